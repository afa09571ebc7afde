/*
 * Builds logging requests for the NR and LTE protocol stack layers and for user-plane logging, and
 * sends each one to the core network configurator reached through an ISignalingAccess. After
 * sending, each method writes a trace line. The NR and LTE methods take a uint level, treat 0 as
 * 1, and enable real logging on more layers as the level rises: MAC first, then PDCP, then RLC.
 * The two uplane methods map an int level to IP header logging, IP payload logging or disabled,
 * and apply the same setting to uplink and downlink. The methods share no state, so they can be
 * called in any order, and every call sends a complete new request.
 */
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore;
using VelreFen.Mrt.DeviceApi.SharedLib.Translation;
using RatConfig = Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Config;
using Omit = Rs.Mrt.Testenvironment.Signaling.Sri.Common.Omit;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Logging
{
    /// <summary>
    /// stack logging config class
    /// </summary>
    public static class StackLogging
    {
        /// <summary>
        /// method to config nr stack logging
        /// </summary>
        /// <param name="signalingAccess">signaling access</param>
        /// <param name="logLevel">log level</param>
        public static void ConfigureNrStackLogging(ISignalingAccess signalingAccess, uint logLevel = 1U)
        {
            // Level 0 is folded into 1, so both 0 and 1 disable all three layers. Any value above
            // 3 falls to the default branch, so a level of 7 behaves exactly like 4.
            logLevel = logLevel == 0 ? 1U : logLevel;

            // Each layer gets a LoggingConfig with an empty DataLogging object up front, so the
            // switch below can assign DataLogging.Disable without checking for null.
            var stackLoggingConfigurationReq = new RatConfig.NrLoggingConfigReq()
            {
                MacLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig()
                {
                    DataLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig.Types.DataLogging(),
                },
                PdcpLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig()
                {
                    DataLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig.Types.DataLogging(),
                },
                RlcLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig()
                {
                    DataLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig.Types.DataLogging(),
                }
            };

            // Levels add layers step by step. Level 1 disables MAC, PDCP and RLC; level 2 enables
            // MAC only; level 3 enables MAC and PDCP; level 4 and above enable all three. Every
            // layer whose real logging is disabled also gets an Omit in DataLogging.Disable.
            switch (logLevel)
            {
                case 1:
                    stackLoggingConfigurationReq.MacLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.MacLogging.DataLogging.Disable = new Omit();
                    stackLoggingConfigurationReq.PdcpLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.PdcpLogging.DataLogging.Disable = new Omit();
                    stackLoggingConfigurationReq.RlcLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.RlcLogging.DataLogging.Disable = new Omit();
                    break;
                // MAC real logging is enabled here, but its DataLogging is left as the empty
                // object built above. The LTE variant sets a payload byte count at this point
                // instead.
                case 2:
                    stackLoggingConfigurationReq.MacLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    stackLoggingConfigurationReq.PdcpLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.PdcpLogging.DataLogging.Disable = new Omit();
                    stackLoggingConfigurationReq.RlcLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.RlcLogging.DataLogging.Disable = new Omit();
                    break;
                case 3:
                    stackLoggingConfigurationReq.MacLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    stackLoggingConfigurationReq.PdcpLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    stackLoggingConfigurationReq.RlcLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.RlcLogging.DataLogging.Disable = new Omit();
                    break;
                // No DataLogging field is set for any layer in this branch, so all three layers
                // keep the empty DataLogging created at construction.
                default:
                    stackLoggingConfigurationReq.MacLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    stackLoggingConfigurationReq.PdcpLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    stackLoggingConfigurationReq.RlcLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    break;
            }

            // The request is sent only after the switch has filled in every layer. The trace line
            // reports the adjusted level, so a call with 0 is logged as 1.
            signalingAccess.CoreNetworkConfigurator.ConfigureNrLoggingRequest(stackLoggingConfigurationReq);
            DslTrace.Information($"NR Stack logging configured with loglevel ::{logLevel}", nameof(ConfigureNrStackLogging));
        }

        /// <summary>
        /// method to config lte stack logging
        /// </summary>
        /// <param name="signalingAccess">signaling access</param>
        /// <param name="logLevel">log level</param>
        public static void ConfigureLteStackLogging(ISignalingAccess signalingAccess, uint logLevel = 1U)
        {
            // Same normalisation as the NR method: 0 becomes 1, and values above 3 reach the
            // default branch.
            logLevel = logLevel == 0 ? 1U : logLevel;

            // DataLogging is pre-created on each layer so the switch can assign Disable or
            // PayloadNumBytes directly.
            var stackLoggingConfigurationReq = new RatConfig.LteLoggingConfigReq
            {
                MacLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig()
                {
                    DataLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig.Types.DataLogging()
                },
                PdcpLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig()
                {
                    DataLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig.Types.DataLogging()
                },
                RlcLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig()
                {
                    DataLogging = new Rs.Mrt.Testenvironment.Signaling.Sri.Common.Set.LoggingConfig.Types.DataLogging()
                }
            };

            // Uses the same layer-by-layer scheme as NR, but every enabled layer also sets
            // DataLogging.PayloadNumBytes to 5 through ToUintType. Disabled layers get an Omit in
            // DataLogging.Disable. For example, level 3 gives MAC and PDCP enabled with 5 payload
            // bytes each, and RLC disabled.
            switch (logLevel)
            {
                case 1:
                    stackLoggingConfigurationReq.MacLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.MacLogging.DataLogging.Disable = new Omit();
                    stackLoggingConfigurationReq.PdcpLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.PdcpLogging.DataLogging.Disable = new Omit();
                    stackLoggingConfigurationReq.RlcLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.RlcLogging.DataLogging.Disable = new Omit();
                    break;
                case 2:
                    stackLoggingConfigurationReq.MacLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    stackLoggingConfigurationReq.MacLogging.DataLogging.PayloadNumBytes = 5.ToUintType();
                    stackLoggingConfigurationReq.PdcpLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.PdcpLogging.DataLogging.Disable = new Omit();
                    stackLoggingConfigurationReq.RlcLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.RlcLogging.DataLogging.Disable = new Omit();
                    break;
                case 3:
                    stackLoggingConfigurationReq.MacLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    stackLoggingConfigurationReq.MacLogging.DataLogging.PayloadNumBytes = 5.ToUintType();
                    stackLoggingConfigurationReq.PdcpLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    stackLoggingConfigurationReq.PdcpLogging.DataLogging.PayloadNumBytes = 5.ToUintType();
                    stackLoggingConfigurationReq.RlcLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Disabled;
                    stackLoggingConfigurationReq.RlcLogging.DataLogging.Disable = new Omit();
                    break;
                // Level 4 and above enable all three layers, each with the same 5-byte payload
                // setting.
                default:
                    stackLoggingConfigurationReq.MacLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    stackLoggingConfigurationReq.MacLogging.DataLogging.PayloadNumBytes = 5.ToUintType();
                    stackLoggingConfigurationReq.PdcpLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    stackLoggingConfigurationReq.PdcpLogging.DataLogging.PayloadNumBytes = 5.ToUintType();
                    stackLoggingConfigurationReq.RlcLogging.RealLogging = Rs.Mrt.Testenvironment.Signaling.Sri.Common.RealLogging.Enabled;
                    stackLoggingConfigurationReq.RlcLogging.DataLogging.PayloadNumBytes = 5.ToUintType();
                    break;
            }

            // The request goes through ConfigureLteLoggingRequest, the LTE counterpart of the NR
            // call above.
            signalingAccess.CoreNetworkConfigurator.ConfigureLteLoggingRequest(stackLoggingConfigurationReq);
            DslTrace.Information($"LTE Stack logging configured with loglevel ::{logLevel}", nameof(ConfigureLteStackLogging));
        }


        /// <summary>
        /// method to config lte uplane client stack logging
        /// </summary>
        /// <param name="signalingAccess">signaling access</param>
        /// <param name="logLevel">log level</param>
        public static void ConfigureLteUpcStackLogging(ISignalingAccess signalingAccess, int logLevel = 1)
        {
            // A single UplaneLoggingLevel instance is built and assigned to both uplink and
            // downlink, so the two directions always share the same level.
            var loggingLevel = new UplaneLoggingLevel();
            // Unlike the stack methods, the level is a signed int and is not normalised. 1 logs IP
            // headers and 2 logs IP payload; 0, negative values and anything above 2 disable
            // uplane logging. The default argument of 1 therefore means header logging, not off.
            switch (logLevel)
            {
                case 1:
                    loggingLevel.Value = UplaneLoggingLevel.Types.Enum.IpHeaders;
                    break;
                case 2:
                    loggingLevel.Value = UplaneLoggingLevel.Types.Enum.IpPayload;
                    break;
                default:
                    loggingLevel.Value = UplaneLoggingLevel.Types.Enum.Disabled;
                    break;
            }

            // The setting goes to the EPS NAS behavior configurator, whereas the NR method below
            // uses the 5GS one.
            signalingAccess.CoreNetworkConfigurator.EpsNasBehaviorConfigurator.SetUplaneLoggingLevel(new UplaneLogging
            {
                UplinkLogging = loggingLevel,
                DownlinkLogging = loggingLevel
            });
            // The raw logLevel is traced, so a call with 5 is logged as 5 even though logging was
            // set to disabled.
            DslTrace.Information($"UPC Stack logging configured with loglevel ::{logLevel}", nameof(ConfigureLteUpcStackLogging));
        }

        /// <summary>
        /// method to config nr uplane client stack logging
        /// </summary>
        /// <param name="signalingAccess">signaling access</param>
        /// <param name="logLevel">log level</param>
        public static void ConfigureNrUpcStackLogging(ISignalingAccess signalingAccess, int logLevel = 1)
        {
            // Uses the same mapping as the LTE uplane method; only the target configurator
            // differs.
            var loggingLevel = new UplaneLoggingLevel();
            switch (logLevel)
            {
                case 1:
                    loggingLevel.Value = UplaneLoggingLevel.Types.Enum.IpHeaders;
                    break;
                case 2:
                    loggingLevel.Value = UplaneLoggingLevel.Types.Enum.IpPayload;
                    break;
                default:
                    loggingLevel.Value = UplaneLoggingLevel.Types.Enum.Disabled;
                    break;
            }

            // The same level object is sent for both directions, this time through
            // FivegsNasBehaviorConfigurator.
            signalingAccess.CoreNetworkConfigurator.FivegsNasBehaviorConfigurator.SetUplaneLoggingLevel(new UplaneLogging
            {
                UplinkLogging = loggingLevel,
                DownlinkLogging = loggingLevel
            });
            // The message text matches the LTE uplane trace, so only the method name passed as the
            // second argument tells the two apart.
            DslTrace.Information($"UPC Stack logging configured with loglevel ::{logLevel}", nameof(ConfigureNrUpcStackLogging));
        }
    }
}
