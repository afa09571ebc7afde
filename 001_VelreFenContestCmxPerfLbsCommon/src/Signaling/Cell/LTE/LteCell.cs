/*
 * Wraps one LTE cell of the signaling tester. The constructor keeps the service provider and casts
 * the cell settings to their LTE form. CreateCell builds the cell request from those settings,
 * adds the cell to a tracking area and stores the returned configurator. It then rewrites the EPS
 * NAS default behaviors for attach and PDN connectivity. StartCell and StopCell use that stored
 * configurator, so CreateCell must run first. The other methods each send one signaling procedure
 * and report the outcome as a verdict, a trace message or a TestAbortException.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.NSA;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.As.Lte;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Nas;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingExtension;
using VelreFen.Mrt.DeviceApi.SharedLib.Translation;
using Rs.Mrt.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Eps;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Config.Tdd.Types;
using System;
using System.Threading;
using ContestCommonTypes = VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Cell.LTE
{
    /// <summary>
    ///     LTE cell implementation (using SFA)
    /// </summary>
    public class LteCell : ICell
    {
        /// <summary>
        /// Same object as CellSettingsCommon.CellData, cast once in the constructor; the direct
        /// cast throws if the cell data is of another, non-LTE settings type.
        /// </summary>
        private readonly ICellSettingsLte lteCellSettings;
        private readonly ILbsCommonServiceProvider commonServiceProvider;
        /// <summary>
        /// Taken from the service provider at construction and used by RrcRelease;
        /// TriggerRrcConnectionReconfiguration goes through the SFA extension access instead.
        /// </summary>
        private readonly ISignalingAccess signalingAccess;

        public void ConfigureResourceSchedulerDl()
        {
        }

        public void ConfigureResourceSchedulerUl()
        {
        }

        /// <summary>
        /// Returns Passed only when the tester reports Ok. Any other result code becomes Failed
        /// rather than an exception, so callers must check the verdict.
        /// </summary>
        public LbsVerdict RrcRelease(
            Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.LteRrcReleaseCause.Types.Enum rrcConnectionCause =
                Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.LteRrcReleaseCause.Types.Enum.UserInactivity)
        {
            var errorCode = signalingAccess.UeConfigurator.UeAsContextConfigurator
                .SendLteRrcConnectionRelease(rrcConnectionCause);

            DslReport.Information($"RRC Connection Release - ErrorCode {errorCode.Code.Value}");

            return errorCode.Code.Value.Equals(Result.Types.Type.Ok) ? LbsVerdict.Passed : LbsVerdict.Failed;
        }

        /// <summary>
        ///     Constructs a LTE cell object
        /// </summary>
        /// <param name="commonServiceProvider">Provides access to other services</param>
        /// <param name="cellSettingsCommon">Contains common settings for cells</param>
        public LteCell(ILbsCommonServiceProvider commonServiceProvider,
            ICellConfigurationWithPath<ICellSettingsCommon> cellSettingsCommon)
        {
            // Only the provider is checked here; cellSettingsCommon is used without a check when
            // CellData is read below.
            if (commonServiceProvider == null)
            {
                throw new ArgumentNullException(nameof(commonServiceProvider),
                    $"{nameof(commonServiceProvider)} is null in {nameof(LteCell)}");
            }

            this.commonServiceProvider = commonServiceProvider;
            signalingAccess = this.commonServiceProvider.SignalingAccess;
            CellSettingsCommon = cellSettingsCommon;
            lteCellSettings = (ICellSettingsLte)CellSettingsCommon.CellData;
        }

        /// <summary>
        /// Null until CreateCell runs; StartCell and StopCell dereference it without a check.
        /// </summary>
        public ILteCellServiceConfigurator LteCellServiceConfigurator { get; private set; }
        public ICellConfigurationWithPath<ICellSettingsCommon> CellSettingsCommon { get; }

        public void CreateCell(ITrackingAreaConfigurator trackingAreaConfigurator)
        {
            DslTrace.Information("CreateLteCell: Configuring LTE cell", nameof(CreateCell));
            // The two behavior updates run after the cell is added; each reads the EPS NAS default
            // behavior, changes one branch and writes the whole behavior back.
            LteCellServiceConfigurator = trackingAreaConfigurator.AddLteCell(CreateCellRequest());

            UpdateAttachBehavior();
            UpdatePdnConnectivityBehavior();
        }

        public void StartCell()
        {
            // Network emulation is started before the cell on every StartCell call, not just the
            // first.
            commonServiceProvider.SfaAccess.StartNetworkEmulation();

            DslTrace.Information(
                $"Starting LTE Cell. Resource: {LteCellServiceConfigurator.LteCellService.ResourceName}",
                nameof(StartCell));

            var errorCode = LteCellServiceConfigurator.LteCellService.StartCell();
            // A null result also takes the else branch, where the cause is interpolated as an
            // empty string.
            if (errorCode?.Code.Value == Result.Types.Type.Ok)
            {
                DslTrace.Information(
                    $"LTE Cell '{LteCellServiceConfigurator.LteCellService.ResourceName}' started",
                    nameof(StartCell));
            }
            else
            {
                throw new TestAbortException($"Cell creation failed for Lower layer with cause {errorCode?.What.Value}");
            }
        }

        public void StopCell()
        {
            DslTrace.Information(
                $"Stopping LTE Cell. Resource: {LteCellServiceConfigurator.LteCellService.ResourceName}",
                nameof(StopCell));

            // Same check as StartCell: anything but an Ok code, including a null result, aborts
            // the test.
            var errorCode = LteCellServiceConfigurator.LteCellService.StopCell();
            if (errorCode?.Code.Value == Result.Types.Type.Ok)
            {
                DslTrace.Information(
                    $"LTE Cell '{LteCellServiceConfigurator.LteCellService.ResourceName}' stopped",
                    nameof(StopCell));
            }
            else
            {
                throw new TestAbortException($"Cell stop failed for Lower layer with cause {errorCode?.What.Value}");
            }
        }

        /// <summary>
        /// Send failures and a missing detach accept are only traced; the caller learns of a
        /// failure only through an exception from the detach helper, which is logged and rethrown.
        /// </summary>
        public void MtDetach(bool waitForDetach = true)
        {
            try
            {
                DslTrace.Information("Send MT Detach", nameof(MtDetach));

                var lteMtDetach = new LteMTDetach(commonServiceProvider);

                var verdict = lteMtDetach.SendMtDetach(waitForDetach);
                if (verdict == LbsVerdict.Passed)
                {
                    DslTrace.Information("MT Detach Sent", nameof(MtDetach));
                    // Without waiting for the accept, a fixed 2000 ms pause follows a successful
                    // send before returning.
                    if (!waitForDetach)
                    {
                        Thread.Sleep(2000);
                        return;
                    }

                    // Waits for the EMM detach accept with the argument 5; both outcomes are only
                    // traced and the method returns normally either way.
                    verdict = lteMtDetach.WaitForEmmDetachAccept(5);
                    if (verdict == LbsVerdict.Passed)
                    {
                        DslTrace.Information("EmmDetachAccept received", nameof(MtDetach));
                    }
                    else
                    {
                        DslTrace.Information("EmmDetachAccept receive timeout",
                            nameof(MtDetach));
                    }
                }
                else
                {
                    DslTrace.Error("MT Detach Send failed", nameof(MtDetach));
                }
            }
            catch (System.Exception e)
            {
                DslTrace.Information("Exception during MT-Detach " + e.Message, nameof(MtDetach));
                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }
        }

        public void TriggerRrcConnectionReconfiguration(
            Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Common.PeerLocalConfigType
                .Types.Enum
                configType = Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Common.PeerLocalConfigType.Types.Enum
                    .PeerAndLocal)
        {
            // The error code is only traced, not turned into a verdict or exception, so a failed
            // reconfiguration goes unnoticed by callers.
            var signalingAccessExt = SignalingExtensionsFactory.GetSignalingAccessWithExtensions(commonServiceProvider.SfaAccess);
            var errorCode = signalingAccessExt.UeConfigurator
                .SendLteRrcConnectionReconfiguration(configType);

            DslTrace.Information(
                $"RRC Connection Reconfiguration ({configType})- ErrorCode {errorCode.Code.Value}",
                nameof(TriggerRrcConnectionReconfiguration));
        }

        /// <summary>
        /// Builds the request only from the stored settings: preferred network, physical cell id,
        /// band, TDD frame config for TDD bands, antenna ports, and downlink power when one is set.
        /// </summary>
        private CreateCellReq CreateCellRequest()
        {
            DslTrace.Information("CreateLteCell: Building CreateCellRequest ...", nameof(CreateCellRequest));
            CreateCellReq createLteCellReq = new CreateCellReq
            {
                PreferredNetwork = new PreferredNetwork
                {
                    Value = PreferredNetwork.Types.Type.FrequencyBandIndicatorDataLayer
                },
                PhysicalCellId = new PhysicalCellId
                {
                    Value = lteCellSettings.PhysicalCellId
                }
            };
            // The band, channel type and bandwidth settings go into an Earfcn, whose conversion
            // supplies the request's band.
            Earfcn earfcn = new Earfcn(CellSettingsCommon.AsLte.Band, CellSettingsCommon.AsLte.ChannelType,
                CellSettingsCommon.AsLte.Bandwidth);

            DslTrace.Information(
                $"Creating LTE cell for band {CellSettingsCommon.AsLte.Band}" +
                $", channel type {CellSettingsCommon.AsLte.ChannelType}" +
                $", bandwidth {CellSettingsCommon.AsLte.Bandwidth}", nameof(CreateCellRequest));

            createLteCellReq.Band = new Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Config.CellFrequencyBand();
            createLteCellReq.Band = earfcn.ToSriLteCellFrequencyBandType();
            // For TDD bands the special subframe pattern and subframe assignment are set on the
            // Tdd part of the converted band.
            if (CellSettingsCommon.AsLte.Band.DuplexingMode == ContestCommonTypes.DuplexingMode.Tdd)
            {
                createLteCellReq.Band.Tdd.TddConfig = new TddConfigSignaling
                {
                    SpecialSubframePattern = lteCellSettings.LteCellTddConfiguration.SpecialSubframePattern,
                    SubframeAssignment = lteCellSettings.LteCellTddConfiguration.SubframeAssignment
                };
            }

            // The initializer above does not set Antenna, so this block fills it in unless
            // CreateCellReq sets one itself.
            if (createLteCellReq.Antenna == null)
            {
                createLteCellReq.Antenna = new CellAntenna
                {
                    BeamformingAntennaPorts = new Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.BeamformingAntennaPorts
                    {
                        Value = lteCellSettings.LteCellBeamformingNumOfAntPorts.ToSriLteBeamformingAntennaPortsType()
                    }
                };

                // A stream count of zero leaves DlIqStreams unset; any other value is converted
                // and sent.
                if (lteCellSettings.LteDlIqDataStreams != 0)
                    createLteCellReq.Antenna.DlIqStreams = new Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.DlIqDataStreams()
                        { Value = lteCellSettings.LteDlIqDataStreams.ToSriLteDlIqDataStreamsType() };
            }

            // A null DownlinkPower leaves Power unset; otherwise its value becomes the reference
            // signal EPRE of the downlink transmitter config.
            if (lteCellSettings.DownlinkPower != null)
            {
                createLteCellReq.Power = new CellPower
                {
                    Dl = new CellDlPower
                    {
                        TxConfig = new CellDlPower.Types.TransmitterConfig
                        {
                            RsEpre = new PowerLevel
                            {
                                Value = lteCellSettings.DownlinkPower.Value
                            }
                        },
                    },
                };
            }

            return createLteCellReq;
        }

        /// <summary>
        /// Fills every missing level of the attach behavior with new objects, gives the attach's
        /// default bearer QCI 9 and IPv4v6, and writes the behavior back.
        /// </summary>
        private void UpdateAttachBehavior()
        {
            var defaultBehavior = commonServiceProvider.SignalingAccess.CoreNetworkConfigurator.EpsNasBehaviorConfigurator.DefaultBehavior;

            defaultBehavior.EmmAttach = defaultBehavior.EmmAttach ?? new EmmAttachBehaviorRequest();
            defaultBehavior.EmmAttach.Choice = defaultBehavior.EmmAttach.Choice ?? new EmmAttachBehavior();

            // An empty oneof becomes an Attach procedure; if another case is already set, the
            // bearer config below is skipped and the behavior is written back as read.
            if (defaultBehavior.EmmAttach.Choice.BehaviorOneOfCase ==
                EmmAttachBehavior.BehaviorOneOfOneofCase.None)
            {
                defaultBehavior.EmmAttach.Choice.Attach = new EmmAttachProcedure();
            }

            if (defaultBehavior.EmmAttach.Choice.BehaviorOneOfCase ==
                EmmAttachBehavior.BehaviorOneOfOneofCase.Attach)
            {
                defaultBehavior.EmmAttach.Choice.Attach.Subbehavior = defaultBehavior.EmmAttach.Choice.Attach.Subbehavior
                                                                      ?? new EmmAttachSubBehaviors();
                defaultBehavior.EmmAttach.Choice.Attach.Subbehavior.PdnConnectivity =
                    defaultBehavior.EmmAttach.Choice.Attach.Subbehavior.PdnConnectivity
                    ?? new EpsPdnConnectivitySubBehavior();
                defaultBehavior.EmmAttach.Choice.Attach.Subbehavior.PdnConnectivity.DefaultBearerActivateRequest =
                    defaultBehavior.EmmAttach.Choice.Attach.Subbehavior.PdnConnectivity.DefaultBearerActivateRequest
                    ?? new EpsDefaultBearerActivate();
                // The whole config is replaced, not merged: an earlier config on this path, such
                // as another QCI, ends up as Qci9 with Ipv4v6.
                defaultBehavior.EmmAttach.Choice.Attach.Subbehavior.PdnConnectivity.DefaultBearerActivateRequest.Config
                    = new EpsDefaultBearerConfig
                    {
                        QosClassIdentifier = new EpsQci { Value = EpsQci.Types.Enum.Qci9 },
                        PreferredPdnType = new EpsPdnType { Value = EpsPdnType.Types.Enum.Ipv4v6 }
                    };
            }

            commonServiceProvider.SignalingAccess.CoreNetworkConfigurator.EpsNasBehaviorConfigurator
                .SetDefaultBehavior(defaultBehavior);
        }

        /// <summary>
        /// Works like UpdateAttachBehavior on the standalone PDN connectivity branch, where the
        /// default bearer instead gets QCI 5 and IPv6.
        /// </summary>
        private void UpdatePdnConnectivityBehavior()
        {
            var defaultBehavior = commonServiceProvider.SignalingAccess.CoreNetworkConfigurator.EpsNasBehaviorConfigurator.DefaultBehavior;

            defaultBehavior.EpsPdnConnectivity = defaultBehavior.EpsPdnConnectivity ?? new EpsPdnConnectivityBehaviorRequest();
            defaultBehavior.EpsPdnConnectivity.Choice = defaultBehavior.EpsPdnConnectivity.Choice ?? new EpsPdnConnectivityBehavior();

            // An empty oneof becomes a default bearer activation so the case check below matches;
            // any other set case is written back untouched.
            if (defaultBehavior.EpsPdnConnectivity.Choice.BehaviorOneOfCase == EpsPdnConnectivityBehavior.BehaviorOneOfOneofCase.None)
            {
                defaultBehavior.EpsPdnConnectivity.Choice.DefaultBearerActivateRequest = new EpsDefaultBearerActivate();
            }

            if (defaultBehavior.EpsPdnConnectivity.Choice.BehaviorOneOfCase == EpsPdnConnectivityBehavior.BehaviorOneOfOneofCase.DefaultBearerActivateRequest)
            {
                defaultBehavior.EpsPdnConnectivity.Choice.DefaultBearerActivateRequest = defaultBehavior
                                                                                             .EpsPdnConnectivity.Choice.DefaultBearerActivateRequest
                                                                                         ?? new EpsDefaultBearerActivate();
                // Replaces any earlier config on this branch with QCI 5 and IPv6; the attach
                // branch keeps its own QCI 9 and IPv4v6 settings.
                defaultBehavior.EpsPdnConnectivity.Choice.DefaultBearerActivateRequest.Config
                    = new EpsDefaultBearerConfig
                    {
                        QosClassIdentifier = new EpsQci { Value = EpsQci.Types.Enum.Qci5 },
                        PreferredPdnType = new EpsPdnType { Value = EpsPdnType.Types.Enum.Ipv6 }
                    };
            }

            commonServiceProvider.SignalingAccess.CoreNetworkConfigurator.EpsNasBehaviorConfigurator
                .SetDefaultBehavior(defaultBehavior);
        }
    }
}
