/*
 * Prepares the LBS and GNSS settings for each loop of a contest run and rearranges satellite
 * signal parameters to match the selected 3GPP test case. SimulatedScenario and
 * currentOffsetForScenarioStartTime are the state shared across loops. SetActiveScenario uses the
 * first to pick a scenario, and ForwardStartTime uses it to decide when to grow the second.
 * LbsServerSpecific then turns that offset into the scenario date and time of day, so it must run
 * after ForwardStartTime to pick up a new jump. Every power rotation first strips the Beidou
 * geostationary offset and then adds it back, so the offset stays with satellites of SVID five or
 * below. SetGenericSuplParameters fills the SUPL block from the DUT information service and checks
 * that the DUT supports the chosen SUPL init transport.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
    using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
    using VelreFen.Contest.CommonTypes;
    using VelreFen.Contest.Technologies.Lbs;
    using VelreFen.Mrt.DeviceApi.SharedLib.Logging;

    /// <summary>
    /// Holds the per-run counters and works on settings containers passed in by the caller. The
    /// static helpers take no instance state.
    /// </summary>
    public class LbsSignaling
    {
        private readonly IContestPlatformServiceProvider serviceProvider;
        private readonly LbsConformanceContainer conformanceSettings;
        /// <summary>
        /// Added to each scenario's nominal start time in LbsServerSpecific. It starts at zero,
        /// grows by TimeJump4ToD once per full cycle of scenarios, and falls back to zero once it
        /// passes the scenario's viable running time.
        /// </summary>
        private TimeSpan currentOffsetForScenarioStartTime;

        /// <summary>
        /// Power taken off Beidou satellites with SVID of five or below before a rotation and put
        /// back afterwards. Because of this, the extra power belongs to the satellite's position in
        /// the list and never travels with a rotated value.
        /// </summary>
        private RatioLog BeidouGeoPowerOffset { get; } = new RatioLog(5);

        public LbsSignaling(IContestPlatformServiceProvider serviceProvider, LbsConformanceContainer conformanceSettings)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider), "serviceBroker is null in Lbs.Common.RATSignaling");
            }

            if (conformanceSettings == null)
            {
                throw new ArgumentNullException(nameof(conformanceSettings), "conformanceSettings is null in Lbs.Common.LbsSignaling");
            }

            this.serviceProvider = serviceProvider;
            // Only the LbsSettings interface is kept as a public property. The whole container is
            // still stored so that SUPL setup can read the emergency call default from Common.
            this.LbsSettings = conformanceSettings.LbsSettings;
            this.conformanceSettings = conformanceSettings;
            this.currentOffsetForScenarioStartTime = TimeSpan.FromDays(0);

            // Starts at 1. With three scenarios, SetActiveScenario gives (1 % 3) + 1 = 2 first,
            // then 3 for 2, then 1 for 3, and 2 again for 4.
            this.SimulatedScenario = 1;
        }

        public ILbsSettings LbsSettings { get; }

        public int SimulatedScenario { get; set; }

        /// <summary>
        /// Set Random Ue Position.
        /// </summary>
        /// <param name="lbsSettings">The LBS-Settings.</param>
        public static void SetRandomUePosition(LbsSettingsContainer lbsSettings)
        {
            // Altitude bounds and the offset limit are read as plain meters and wrapped back into
            // Length values below.
            var minAltitude = lbsSettings.GnssSettings.MinOverSeaLevel.Meters;
            var maxAltitude = lbsSettings.GnssSettings.MaxOverSeaLevel.Meters;
            var maxOffset = lbsSettings.GnssSettings.MaxRandomLocationOffsetToRefPosition.Meters;
            // Only half of the configured maximum offset is passed on. For example, 1000 m
            // configured becomes 500 m given to GetRandomLocation.
            maxOffset = maxOffset / 2;
            var altitudeRange = new Range<Length>(Length.FromMeters(minAltitude), Length.FromMeters(maxAltitude));

            var activeLbsScenario = lbsSettings.GnssSettings.GetActiveScenario();

            // Draws a spherical WGS84 point near the active scenario's default reference position,
            // limited by the halved offset and the altitude range.
            var randomLocationToRefPosition = activeLbsScenario.DefaultReferencePosition.GetRandomLocation(Length.FromMeters(maxOffset), altitudeRange);

            // Stores the random point as east-north-up coordinates relative to the same reference
            // position that was used to draw it, so the result is an offset and not an absolute
            // position.
            lbsSettings.UeRelativeLocation = LocationEnu.FromSphericalWgs84WithReference(randomLocationToRefPosition, activeLbsScenario.DefaultReferencePosition);
        }

        public void GnssSimulatorSpecific(ref LbsSettingsContainer lbsSettings)
        {
            // When the OTDOA test is enabled, no satellite parameters are touched at all.
            if (lbsSettings.OtdoaSettings.TestEnable)
            {
            }
            else
            {
                var activeScenario = lbsSettings.GnssSettings.GetActiveScenario();

                // Each branch changes only the active scenario's satellites.
                // High-dynamic-performance and unknown test cases leave the scenario as
                // configured.
                switch (lbsSettings.GnssSettings.TestCase3Gpp)
                {
                    case Gnss3GppTestCase.RedCapCoarseTimeAssistance:
                        this.RotateCoarseTimeAssistancePowerLevel(activeScenario);
                        break;
                    case Gnss3GppTestCase.RedCapHighDynamicPerformance:
                        break;
                    case Gnss3GppTestCase.RedCapJointWarmStarWithGnss:
                        // Don't configure anything here, it will be done at the IRps or UPlaneUpdateSent event.
                        break;
                    case Gnss3GppTestCase.RedCapSingleTone:
                        this.ScrambleDynamicRangePowerLevels(activeScenario);
                        break;
                    case Gnss3GppTestCase.RedCapMultipathCharacteristics:
                        ScrambleMultiPathConfiguration(activeScenario);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Set the active gnss scenario for the current contest loop
        /// </summary>
        /// <param name="lbsSettings">The LBS-Settings.</param>
        public void SetActiveScenario(LbsSettingsContainer lbsSettings)
        {
            // With a single scenario, ActiveScenario is left as it was configured. The modulo
            // makes the index wrap, so it always stays between 1 and the scenario count.
            if (lbsSettings.GnssSettings.TestScenarios.Count() > 1)
            {
                // Support SimulatedScenario values greater than the number of total scenarios: after simulating last scenario, it has to start simulating the first scenario
                lbsSettings.GnssSettings.ActiveScenario = (this.SimulatedScenario % lbsSettings.GnssSettings.TestScenarios.Count()) + 1;
            }
        }

        public void SetActiveGnssPositioningMethod(ref LbsSettingsContainer lbsSettings)
        {
            var pathSearchService = this.serviceProvider.GetService<IPathSearchService>();
            // Both values come from the currently active entries of the test plan's enum loops, so
            // each loop iteration can select a different method and protocol.
            lbsSettings.MeasurementSettings.PositioningMethod = pathSearchService.GetTestplanConfiguration().EnumLoop<GnssPositioningMethod>().Active;
            lbsSettings.SignalingProtocol = pathSearchService.GetTestplanConfiguration().EnumLoop<SignalingProtocolType>().Active;

            // The rejection happens after both settings have already been written, so the
            // container keeps the RRC protocol when the exception propagates.
            if (lbsSettings.SignalingProtocol == SignalingProtocolType.Rrc)
            {
                throw new ProtocolViolationException("RRC Protocol isn't supported");
            }
        }

        /// <summary>
        /// Forwards the start time of the GNSS simulation scenarios by the value in TimeJump - called at the start of each loop of a confidence level.
        /// </summary>
        /// <param name="lbsSettings">Settings of the test scenarios.</param>
        public void ForwardStartTime(LbsSettingsContainer lbsSettings)
        {
            var activeScenario = lbsSettings.GnssSettings.GetActiveScenario();
            // A missing time jump counts as zero, so the offset stays unchanged even when the
            // cycle condition holds.
            var timeJump = lbsSettings.MeasurementSettings.TimeJump4ToD ?? TimeSpan.Zero;

            // The offset only advances when SimulatedScenario is a whole multiple of the scenario
            // count, and not before the first full cycle. With three scenarios it moves at 3, 6, 9
            // and so on. An empty scenario list makes the modulo throw DivideByZeroException.
            if (this.SimulatedScenario >= lbsSettings.GnssSettings.TestScenarios.Count() && (this.SimulatedScenario % lbsSettings.GnssSettings.TestScenarios.Count()) == 0)
            {
                this.currentOffsetForScenarioStartTime += timeJump;

                // once over 1 hour (viable running time), reset offset to 0
                // HINT: the concept of carrying forward the time jump irrelevant of the Viable Running Time is misleading in production code.
                // But we need to stay here for some backwards compatibility that already exists in some testsuites.
                if (this.currentOffsetForScenarioStartTime > activeScenario.ViableRunningTimeToMaintainHdop)
                {
                    this.currentOffsetForScenarioStartTime = TimeSpan.FromMinutes(0);
                }
            }
        }

        public void LbsServerSpecific(LbsSettingsContainer settings)
        {
            var activeScenario = settings.GnssSettings.GetActiveScenario();
            // If the offset conversion yields no value, zero seconds is added and the nominal
            // start time is used unchanged.
            settings.MeasurementSettings.ScenarioDateTime = activeScenario.NominalStartTime + (Time.FromTimeSpanStructure(this.currentOffsetForScenarioStartTime) ?? Time.FromSeconds(0));
            // Time of day is the remainder of the GPS time of week after whole multiples of
            // GnssTime.DaySeconds. It therefore follows the shifted scenario date instead of the
            // wall clock.
            settings.MeasurementSettings.TimeOfDay = TimeSpan.FromSeconds(settings.MeasurementSettings.ScenarioDateTime.GpsTimeOfWeek % GnssTime.DaySeconds);
        }

        public void AdjustHighPowerGnssCoarseTimeAssistance(ref LbsSettingsContainer lbsSettings, GnssStandard primaryGnssStandard)
        {
            // Applies only to coarse time assistance with a non-GPS primary system. With GPS as
            // primary, the rotation in GnssSimulatorSpecific alone sets the powers.
            if ((lbsSettings.GnssSettings.TestCase3Gpp != Gnss3GppTestCase.RedCapCoarseTimeAssistance) ||
                (primaryGnssStandard == GnssStandard.Gps))
            {
                return;
            }

            DslReport.Information("Selected Primary GNSS: " + primaryGnssStandard.Value);

            var activeScenario = lbsSettings.GnssSettings.GetActiveScenario();
            var testScenarioCollection = lbsSettings.GnssSettings.TestScenarios.AsCollection();

            // Every test scenario is adjusted, not just the active one, so a later
            // SetActiveScenario switch still finds adjusted powers.
            foreach (var testScenario in testScenarioCollection)
            {
                List<GnssSatellite> satList = testScenario.SatellitesCollection.SimulatedSatellites.ToList();

                bool containsPrimaryGnss = satList.Any(sat => sat.Standard == primaryGnssStandard);
                bool containsGps = satList.Any(sat => sat.Standard == GnssStandard.Gps);

                DslReport.Information("------------ GNSS Constellation: " + testScenario.Description + " ------------");

                // Both .Last() calls in SetPrimaryGnssPower need at least one satellite of each
                // system, which this check guarantees. A scenario with the primary system but no
                // GPS falls through both branches and stays unchanged.
                if (containsPrimaryGnss && containsGps)
                {
                    // The geostationary offset is removed before the powers are compared, so a
                    // Beidou geostationary satellite is judged on its base power and then gets its
                    // offset back.
                    this.RemoveGeostationaryPowerOffsets(satList);
                    this.SetPrimaryGnssPower(satList, primaryGnssStandard);
                    this.AddGeostationaryPowerOffsets(satList);
                }
                else if (!containsPrimaryGnss)
                {
                    DslReport.Information("Selected Primary GNSS is not part of Constellation, No change made");
                }

                // PRINT CONFIG
                string conf = string.Empty;
                // Logs the resulting power of every satellite in the scenario, whether or not it
                // was changed.
                foreach (var sv in satList)
                {
                    string confString1 = "SVID: ";
                    confString1 += Convert.ToString(sv.SpaceVehicleId);
                    string confString2 = " Power: ";
                    confString2 += Convert.ToString(sv.Power);
                    DslReport.Information(confString1 + confString2);
                }

                DslReport.Information("------------------------");
            }
        }

        public void SetGenericSuplParameters(ref LbsSettingsContainer settings, LbsConformanceContainer testCaseSettings)
        {
            var serviceBroker = this.serviceProvider.GetService<IDutInformationService>();
            // Key under which the DUT information service stores the set of SUPL init transports
            // that the DUT supports. It is read further down.
            var suplCommParameters = new Guid("F25AF60F-D355-4BF6-9CBE-CDB7AA019F17");

            // Values already set by the test case win in each of these null checks. Only missing
            // values receive defaults.
            if (!settings.SuplSettings.FirstMessageInitiator.HasValue)
            {
                settings.SuplSettings.FirstMessageInitiator = FirstLbsMessageInitiator.Service;
            }

            settings.SuplSettings.SslEnable = serviceBroker.Parameters.CommonParameters.SuplSslSupported;
            settings.SuplSettings.SlpUrl = serviceBroker.Parameters.CommonParameters.HomeSlpFqdn;
            settings.SuplSettings.EmergencySlpUrl = serviceBroker.Parameters.CommonParameters.EmergencySlpFqdn;
            // The configured port must fit into an unsigned 16-bit value, otherwise
            // Convert.ToUInt16 throws.
            settings.SuplSettings.SlpPort = Convert.ToUInt16(serviceBroker.Parameters.CommonParameters.SlpPort);
            // The fixed SLP and UE addresses below are IPv4 literals, consistent with the
            // IpVersion.Four set here.
            settings.SuplSettings.IpVersion = IpVersion.Four;
            settings.SuplSettings.SlpIpAddress = System.Net.IPAddress.Parse("172.22.1.201");
            settings.SuplSettings.UeIpAddress = System.Net.IPAddress.Parse("172.22.1.100");

            // An emergency call default comes from the conformance settings given to the
            // constructor, not from the testCaseSettings argument.
            if (!settings.SuplSettings.EmergencyCallActivate.HasValue)
            {
                settings.SuplSettings.EmergencyCallActivate = conformanceSettings.Common.UseEmergencyCall;
                DslTrace.Information($"EmergencyCallActivate has been set to {settings.SuplSettings.EmergencyCallActivate.HasValue && settings.SuplSettings.EmergencyCallActivate.Value}", nameof(this.SetGenericSuplParameters));
            }
            else
            {
                DslTrace.Information($"EmergencyCallActivate was predefined by the Test Case as {settings.SuplSettings.EmergencyCallActivate.HasValue && settings.SuplSettings.EmergencyCallActivate.Value}", nameof(this.SetGenericSuplParameters));
            }

            if (!settings.SuplSettings.PositioningMethod.HasValue)
            {
                // An explicit SUPL method always wins. Otherwise UeAssistedRedCap maps to Msa and
                // any other measurement method maps to Msb. With no measurement method the default
                // is SetAssisted.
                settings.SuplSettings.PositioningMethod = settings.MeasurementSettings.PositioningMethod.HasValue ? (settings.MeasurementSettings.PositioningMethod.Value == GnssPositioningMethod.UeAssistedRedCap ? SuplPositioningMethod.Msa : SuplPositioningMethod.Msb) : SuplPositioningMethod.SetAssisted;
            }

            // SUPL transport setup runs when SUPL is enabled or an emergency call is active. An
            // unset emergency flag counts as false here.
            if (!settings.SuplSettings.SuplEnabled && !(settings.SuplSettings.EmergencyCallActivate ?? false))
            {
                // Do not set anything for SUPL
            }
            else
            {
                var dutSupportedSuplInitTransportMethodList = serviceBroker.Get<CountableSet<SuplDutCapabilities>>(suplCommParameters).ToList();

                // In RnD mode the transport comes from the test case's RnD settings. Otherwise it
                // comes from the DUT service's NR LBS setting, and the log suffix below names that
                // source.
                var suplMethodIgnoringAutoMode = testCaseSettings.RndMode.GetValueOrDefault() ? testCaseSettings.RnDCommunicationProtocolsSettings.SuplInitTransportMethod : serviceBroker.Lbs.SuplInitTransportMethodNr;

                var logMessageToAdd = testCaseSettings.RndMode.GetValueOrDefault() ? "(from Property GUI)" : "(from LBS NR General \"Settings\" tab)";

                var suplMethodToUse = suplMethodIgnoringAutoMode;

                SuplInitTransportMethodsToUse dutSupportedDesiredMethod;

                if (suplMethodToUse ==
                    SuplInitTransportMethodsToUse.Auto)
                {
                    // Auto picks the DUT's best supported transport. It throws only when the
                    // signaling transport is TL3. Otherwise Auto itself is stored when the DUT
                    // lists no transport.
                    dutSupportedDesiredMethod = SelectPreferredDutSupportMethod(dutSupportedSuplInitTransportMethodList, settings.SignalingTransport == SignalingTransportMethod.TL3);
                }
                else
                {
                    DslReport.Information("Configured SUPL InitTransport Method: " + Enum.GetName(typeof(SuplInitTransportMethodsToUse), suplMethodToUse) + " " + logMessageToAdd);

                    // An explicit choice is mapped to the DUT capability enum and must appear in
                    // the DUT's list. Auto cannot reach this branch, so the mapping here is always
                    // direct.
                    if (!dutSupportedSuplInitTransportMethodList.Contains(TranslateSuplMethodFromApplicationToDutServer(dutSupportedSuplInitTransportMethodList, suplMethodToUse)))
                    {
                        var errorMessageToAdd = $"The DUT does not support the selected SUPL init transport method '{suplMethodToUse}' ";
                        throw new ProtocolViolationException(errorMessageToAdd + logMessageToAdd);
                    }

                    dutSupportedDesiredMethod = suplMethodToUse;
                }

                // This is either the DUT-checked explicit method or the Auto selection result.
                settings.SuplSettings.InitialTransportMethod = dutSupportedDesiredMethod;

                if (!settings.SuplSettings.IsWarmSequenceSufficient.HasValue)
                {
                    settings.SuplSettings.IsWarmSequenceSufficient = false;
                }

                if (!settings.SuplSettings.UserNotificationType.HasValue)
                {
                    settings.SuplSettings.UserNotificationType = SuplUserNotificationType.NoNotificationNoVerification;
                }

                // Any protocol other than RRLP is reported as LPP.
                var gnssProtocol = settings.SignalingProtocol == SignalingProtocolType.Rrlp ? "RRLP" : "LPP";
                DslReport.Information("Selected Signaling Protocol for U-Plane: " + gnssProtocol);
            }
        }

        /// <summary>
        /// Rotates power and all multipath settings by one position within each satellite system's
        /// block and gives every satellite in those blocks a new random phase shift.
        /// </summary>
        private static void ScrambleMultiPathConfiguration(IGnssTestScenario activeScenario)
        {
            Random rnd = new Random();

            try
            {
                SatelliteCollection satList = activeScenario.SatellitesCollection;

                // getting the different gnss types in the test
                var gnssStandards = activeScenario.SatellitesCollection.SimulatedSatellites.Select(x => x.Standard).ToList();
                // Systems are ordered by first appearance, and that order decides which index
                // block each system is paired with.
                var gnssType = gnssStandards.Select(x => x).Distinct().ToList();
                var gnssCount = gnssType.Count;

                DslTrace.Information($"GNSS count in Test: {gnssCount}", nameof(ScrambleMultiPathConfiguration));

                // The satellite list is split by index into equal blocks, one per system, so it
                // must be grouped by system in blocks of equal size. For example, 8 satellites in
                // 2 systems give blocks [0,4) and [4,8). With 9 satellites, index 8 is left
                // untouched. An empty list yields zero systems, so the loop and its division are
                // skipped.
                for (int gnss = 0; gnss < gnssCount; gnss++)
                {
                    int start = (satList.SimulatedSatellites.Count() / gnssCount) * gnss;
                    int end = (satList.SimulatedSatellites.Count() / gnssCount) * (gnss + 1);
                    DslTrace.Information($"SVIDs scrambled from index[{start}] to index[{end - 1}]", nameof(ScrambleMultiPathConfiguration));

                    // switcher to the last one of the collection per gnss
                    // get first variables
                    var power = satList.SimulatedSatellites.Where(sat => sat.Standard == gnssType[gnss]).Select(sat => sat.Power).Last();
                    var multipathPower = satList.SimulatedSatellites.Where(sat => sat.Standard == gnssType[gnss]).Select(sat => sat.MultipathPower).Last();
                    var multipathEnabled = satList.SimulatedSatellites.Where(sat => sat.Standard == gnssType[gnss]).Select(sat => sat.MultipathEnabled).Last();
                    var multipathTimeShift = satList.SimulatedSatellites.Where(sat => sat.Standard == gnssType[gnss]).Select(sat => sat.MultipathTimeShift).Last();
                    var multipathDopplerShift = satList.SimulatedSatellites.Where(sat => sat.Standard == gnssType[gnss]).Select(sat => sat.MultipathDopplerShift).Last();
                    // Each satellite takes the values held for the previous one and hands its own
                    // on, all five properties together, so a satellite's multipath set moves as
                    // one unit.
                    for (int i = start; i < end; i++)
                    {
                        var sv = satList.SimulatedSatellites.ElementAt(i);

                        // Switch if SVID is in range
                        var tempPower = sv.Power;
                        sv.Power = power;
                        power = tempPower;

                        var tempmultipathPower = sv.MultipathPower;
                        sv.MultipathPower = multipathPower;
                        multipathPower = tempmultipathPower;

                        var tempmultipathEnabled = sv.MultipathEnabled;
                        sv.MultipathEnabled = multipathEnabled;
                        multipathEnabled = tempmultipathEnabled;

                        var tempmultipathTimeShift = sv.MultipathTimeShift;
                        sv.MultipathTimeShift = multipathTimeShift;
                        multipathTimeShift = tempmultipathTimeShift;

                        var tempmultipathDopplerShift = sv.MultipathDopplerShift;
                        sv.MultipathDopplerShift = multipathDopplerShift;
                        multipathDopplerShift = tempmultipathDopplerShift;

                        // set a random multipath.phase for SVIDs
                        sv.MultipathPhaseShift = (Math.Round(rnd.Next(1, 624) / 100.0, 1));
                    }
                }

                DslTrace.Information("Scrambled Config:--------------", nameof(ScrambleMultiPathConfiguration));

                foreach (var sv in satList.SimulatedSatellites)
                {
                    string conf1 = "SVID: ";
                    string conf2 = " Power: ";
                    string conf3 = " MultiPathPower: ";

                    conf1 += Convert.ToString(sv.SpaceVehicleId);
                    conf2 += Convert.ToString(sv.Power);
                    conf3 += Convert.ToString(sv.MultipathPower);
                    string conf4 = " MultiPath PhaseShift: ";
                    // The phase shift is printed only for satellites with multipath enabled after
                    // the rotation.
                    conf4 += sv.MultipathEnabled ? Convert.ToString(sv.MultipathPhaseShift) : "NA";
                    DslTrace.Information(conf1 + conf2 + conf3 + conf4, nameof(ScrambleMultiPathConfiguration));
                }
            }
            catch (IndexOutOfRangeException e)
            {
                DslTrace.Error("Error Index out of range: " + e.Message, nameof(ScrambleMultiPathConfiguration));
            }
        }

        /// <summary>
        /// Rotates power values by one position. With GPS present, only satellites of primaryGnss
        /// take part and the seed is that system's last power. Without GPS, every satellite
        /// rotates, seeded from the list's last entry.
        /// </summary>
        private static void CyclicalShiftSatellitePowers(IEnumerable<GnssSatellite> simulatedSatellites, bool containsGps, GnssStandard primaryGnss)
        {
            var satList = simulatedSatellites.ToList();

            // Without GPS, an empty list makes .Last() throw. With GPS, at least one primaryGnss
            // satellite must exist for the same call.
            PowerLog temp = (containsGps)
                ? satList.Where(sat => sat.Standard == primaryGnss).Select(sat => sat.Power).Last()
                : satList.Last().Power;

            // For example, GPS powers P1, P2, P3 become P3, P1, P2 when GPS is present. Satellites
            // of other systems are skipped and keep their values.
            foreach (var sat in satList)
            {
                if (containsGps && (sat.Standard != primaryGnss))
                {
                    continue;
                }

                PowerLog tempPower = sat.Power;
                sat.Power = temp;
                temp = tempPower;
            }
        }

        /// <summary>
        /// Returns the first transport in a fixed preference order that the DUT lists. If none is
        /// listed, the result is Auto, which the caller stores as the transport.
        /// </summary>
        private static SuplInitTransportMethodsToUse SelectPreferredDutSupportMethod(List<SuplDutCapabilities> dutSupportedInitTransport, bool throwIfNotFound)
        {
            SuplInitTransportMethodsToUse retVal = SuplInitTransportMethodsToUse.Auto;

            // The selection order is PS1, PS2, TCP, UDP, user plane and control plane.
            if (dutSupportedInitTransport.Contains(SuplDutCapabilities.PushSms))
            {
                retVal = SuplInitTransportMethodsToUse.PushSms;
            }
            else if (dutSupportedInitTransport.Contains(SuplDutCapabilities.PushWap))
            {
                retVal = SuplInitTransportMethodsToUse.PushWap;
            }
            else if (dutSupportedInitTransport.Contains(SuplDutCapabilities.Tcp))
            {
                retVal = SuplInitTransportMethodsToUse.Tcp;
            }
            else if (dutSupportedInitTransport.Contains(SuplDutCapabilities.Udp))
            {
                retVal = SuplInitTransportMethodsToUse.Udp;
            }
            else if (dutSupportedInitTransport.Contains(SuplDutCapabilities.UserPlane))
            {
                retVal = SuplInitTransportMethodsToUse.UserPlane;
            }
            else if (dutSupportedInitTransport.Contains(SuplDutCapabilities.ControlPlane))
            {
                retVal = SuplInitTransportMethodsToUse.ControlPlane;
            }
            else
            {
                // This error is logged whenever nothing matches, even in the case that then
                // throws.
                DslTrace.Error("The DUT does not support any SUPL init transport but the test case does not need SUPL. Going ahead with 'Any' method", nameof(SelectPreferredDutSupportMethod));
                if (throwIfNotFound)
                {
                    throw new InvalidOperationException("The DUT does not support any SUPL init transport while the test case required SUPL. Please configure DUT Settings properly.");
                }
            }

            return retVal;
        }

        /// <summary>
        /// Maps the application's transport enum to the DUT capability enum, one-to-one for every
        /// concrete method.
        /// </summary>
        private static SuplDutCapabilities TranslateSuplMethodFromApplicationToDutServer(List<SuplDutCapabilities> dutSupportedInitTransport, SuplInitTransportMethodsToUse suplInitTransportMethodsToUse)
        {
            switch (suplInitTransportMethodsToUse)
            {
                case SuplInitTransportMethodsToUse.Tcp:
                    return SuplDutCapabilities.Tcp;

                case SuplInitTransportMethodsToUse.Udp:
                    return SuplDutCapabilities.Udp;

                case SuplInitTransportMethodsToUse.ControlPlane:
                    return SuplDutCapabilities.ControlPlane;

                case SuplInitTransportMethodsToUse.PushSms:
                    return SuplDutCapabilities.PushSms;

                case SuplInitTransportMethodsToUse.PushWap:
                    return SuplDutCapabilities.PushWap;

                case SuplInitTransportMethodsToUse.UserPlane:
                    return SuplDutCapabilities.UserPlane;

                case SuplInitTransportMethodsToUse.Auto:
                    // For Auto, the selection runs with throwing enabled, so it yields a concrete
                    // method or an exception. The recursive call therefore returns directly
                    // through one of the concrete cases.
                    return TranslateSuplMethodFromApplicationToDutServer(dutSupportedInitTransport, SelectPreferredDutSupportMethod(dutSupportedInitTransport, true));
                default:
                    throw new InvalidOperationException("TranslateSuplMethodFromDutSereviceToApplication: Unknown SUPL Init transport method: " + suplInitTransportMethodsToUse);
            }
        }

        /// <summary>
        /// Rotates only GPS powers when GPS is present and all powers otherwise. The GEO offset is
        /// removed first and added back last, keeping it with the Beidou geostationary satellites.
        /// </summary>
        private void RotateCoarseTimeAssistancePowerLevel(IGnssTestScenario activeScenario)
        {
            List<GnssSatellite> satList = activeScenario.SatellitesCollection.SimulatedSatellites.ToList();
            var containsGps = satList.Any(sat => sat.Standard == GnssStandard.Gps);

            this.RemoveGeostationaryPowerOffsets(satList);
            CyclicalShiftSatellitePowers(satList, containsGps, GnssStandard.Gps);
            this.AddGeostationaryPowerOffsets(satList);
        }

        /// <summary>
        /// Gives the first GPS satellite whose power differs from the last GPS satellite's power
        /// that last power, and raises the first primary-system satellite by the coarse offset. For
        /// example, GPS powers -130, -130, -145 become -145, -130, -145, and a Beidou first
        /// satellite at -130 becomes -121.
        /// </summary>
        private void SetPrimaryGnssPower(IEnumerable<GnssSatellite> satList, GnssStandard primaryGnssStandard)
        {
            var powerGps = satList.Where(sat => sat.Standard == GnssStandard.Gps).Select(sat => sat.Power).Last();
            var powerPrimaryGnss = satList.Where(sat => sat.Standard == primaryGnssStandard).Select(sat => sat.Power).Last();

            var switchedPrimaryPower = false;
            var switchedGpsPower = false;

            foreach (var sat in satList)
            {
                // When all GPS satellites already share one power, this never fires, so the loop
                // runs to the end of the list.
                if ((sat.Standard == GnssStandard.Gps) && (sat.Power != powerGps) && !switchedGpsPower)
                {
                    sat.Power = powerGps;
                    switchedGpsPower = true;
                }

                if ((sat.Standard == primaryGnssStandard) && !switchedPrimaryPower)
                {
                    sat.Power += this.GetSensitivityCoarsePowerOffset(primaryGnssStandard);
                    switchedPrimaryPower = true;
                }

                // No need to check if all SVs have been checked, because if no changes are made to the power
                // value, break will exit the whole foreach statement properly.

                if (switchedPrimaryPower && switchedGpsPower)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns 9 for Beidou and 5 for GPS, Glonass, Galileo and any other system. Unknown
        /// systems are only traced, not rejected.
        /// </summary>
        private RatioLog GetSensitivityCoarsePowerOffset(GnssStandard gnssType)
        {
            if (gnssType == GnssStandard.Gps || gnssType == GnssStandard.Glonass || gnssType == GnssStandard.Galileo)
            {
                // Galileo uncertain, assumed worst case.
                return new RatioLog(5);
            }
            else if (gnssType == GnssStandard.Beidou)
            {
                return new RatioLog(9);
            }

            DslTrace.Information("Not supported Primary GNSS type", nameof(this.GetSensitivityCoarsePowerOffset));
            return new RatioLog(5);
        }

        /// <summary>
        /// Same block-wise rotation as the multipath scramble, but only power moves, between
        /// removing and restoring the Beidou geostationary offsets.
        /// </summary>
        private void ScrambleDynamicRangePowerLevels(IGnssTestScenario activeScenario)
        {
            List<GnssSatellite> satList = activeScenario.SatellitesCollection.SimulatedSatellites.ToList();

            this.RemoveGeostationaryPowerOffsets(satList);

            SatelliteCollection satCollection = activeScenario.SatellitesCollection;

            // getting the different gnss types in the test
            var gnssStandards = activeScenario.SatellitesCollection.SimulatedSatellites.Select(x => x.Standard).ToList();
            var gnssType = gnssStandards.Select(x => x).Distinct().ToList();
            var gnssCount = gnssType.Count;

            DslTrace.Information($"GNSS count in Test: {gnssCount}", nameof(this.ScrambleDynamicRangePowerLevels));

            // Blocks have size count / gnssCount, so the satellites must be grouped by system in
            // equal-sized blocks. Leftover indexes at the end are not rotated.
            for (int gnss = 0; gnss < gnssCount; gnss++)
            {
                int start = (satCollection.SimulatedSatellites.Count() / gnssCount) * gnss;
                int end = (satCollection.SimulatedSatellites.Count() / gnssCount) * (gnss + 1);
                DslTrace.Information($"SVIDs scrambled from index[{start}] to index[{end - 1}]", nameof(ScrambleDynamicRangePowerLevels));

                // switcher to the last one of the collection per gnss
                var power = satCollection.SimulatedSatellites.Where(sat => sat.Standard == gnssType[gnss]).Select(sat => sat.Power).Last();
                for (int i = start; i < end; i++)
                {
                    var sv = satCollection.SimulatedSatellites.ElementAt(i);

                    // Switch if SVID is in range
                    var tempPower = sv.Power;
                    sv.Power = power;
                    power = tempPower;
                }
            }

            this.AddGeostationaryPowerOffsets(satList);
        }

        /// <summary>
        /// Beidou satellites with SVID of five or below are treated here as geostationary.
        /// Subtracting first means the rotation moves only base powers, so a geostationary
        /// satellite at base -130 plus 5 hands on -130 and not -125.
        /// </summary>
        private void RemoveGeostationaryPowerOffsets(IEnumerable<GnssSatellite> satList)
        {
            foreach (var sat in satList)
            {
                if ((sat.Standard == GnssStandard.Beidou) && (sat.SpaceVehicleId.Id <= 5))
                {
                    sat.Power -= this.BeidouGeoPowerOffset;
                }
            }
        }

        /// <summary>
        /// Must be called after each matching removal. Without it, geostationary satellites would
        /// end up 5 below their intended power, and calling it twice would add the offset twice.
        /// </summary>
        private void AddGeostationaryPowerOffsets(IEnumerable<GnssSatellite> satList)
        {
            foreach (var sat in satList)
            {
                if ((sat.Standard == GnssStandard.Beidou) && (sat.SpaceVehicleId.Id <= 5))
                {
                    sat.Power += this.BeidouGeoPowerOffset;
                }
            }
        }
    }
}
