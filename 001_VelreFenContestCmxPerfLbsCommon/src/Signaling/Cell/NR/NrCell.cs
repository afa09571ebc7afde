/*
 * Builds, starts and stops an NR cell on the signaling tester through the shared service provider,
 * and also drives an RRC release that redirects the UE to LTE. The constructor stores the provider
 * and casts the common cell settings to their NR form. CreateCell has to run before StartCell,
 * StopCell, ConfigureResourceSchedulerUl or the power update, because it sets
 * NrCellServiceConfigurator, the handle every later call goes through. It picks the FR1 or FR2
 * request builder, and either builder sets NrCellArfcn as a side effect, then registers an IMS PDU
 * session behavior. StartCell starts network emulation, starts the cell, checks the result and
 * only then switches uplink power to automatic.
 */
using System;
using mddb_eps_nas_all;
using Rs.Mrt.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Common;
using Result = Rs.Mrt.Testenvironment.Signaling.Sri.Common.Result;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs;
using Rs.Mrt.Testenvironment.Signaling.Sri.Nas.Fivegs.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Common;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Config;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Ue.Config;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Handlers;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Rat.Nr.Config;
using VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.As.Nr;
using VelreFen.Mrt.DeviceApi.SharedLib.SignalingCore.Nas;
using VelreFen.Mrt.DeviceApi.SharedLib.Translation;
using VelreFen.Mrt.DeviceApi.SharedLib.Translation.As.Nr.Tdd;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Cell.NR
{
    public class NrCell : ICell
    {
        /// <summary>
        /// Shared by every method for signaling access, SFA access and the DAPI handle; the
        /// constructor rejects a null one.
        /// </summary>
        private readonly ILbsCommonServiceProvider commonServiceProvider;

        /// <summary>
        /// Redirects the cell for Lte Cell ReSelection
        /// </summary>
        /// <param name="lteEarfcn">Lte Frequency</param>
        public void RedirectReq(uint lteEarfcn)
        {
            // Builds a connection trigger whose RRC release carries an E-UTRA redirection carrier
            // with EPS core network type and the given EARFCN, so the UE is expected to reappear
            // on LTE with a tracking area update.
            DslReport.Information("Trigger NR RRC Release");
            // Sent RRC Release
            var triggerReq = new ConnectionTriggerCommandReq()
            {
                RrcRelease = new TriggerReleaseRrcConnection()
                {
                    RedirectCarrier = new RedirectedCarrierInfo()
                    {
                        Lte = new CarrierInfoEUTRA()
                        {
                            CorenetworkType = new CoreNetworkSystem()
                            {
                                Type = CoreNetworkSystem.Types.Enum.Eps
                            },
                            Earfcn = new Earfcn()
                            {
                                Value = lteEarfcn
                            }
                        }
                    }
                },
            };
            // The release is sent through the UE AS context's connection control service, not
            // through the cell service, so this works without NrCellServiceConfigurator.
            commonServiceProvider.SignalingAccess.UeConfigurator.UeAsContextConfigurator.ConnectionControlService.TriggerCommand(triggerReq);
            // Received is read straight after construction, so this object serves as the wait for
            // an EMM Tracking Area Update Accept; 60 is passed as its limit argument.
            WaitForPeerMessage<_EmmMsgTrackingAreaUpdateAccept> _waitforLteTauAcceptMessage = new WaitForPeerMessage<_EmmMsgTrackingAreaUpdateAccept>(commonServiceProvider, 60);
            if (_waitforLteTauAcceptMessage.Received)
            {
                // Only the success case is traced; if no accept arrives the method returns
                // normally without reporting or throwing.
                DslTrace.Information("Received TAU over LTE");
            }
        }

        /// <summary>
        /// Empty body, so a downlink scheduler request through this class changes nothing.
        /// </summary>
        public void ConfigureResourceSchedulerDl()
        {
        }

        /// <summary>
        /// Needs NrCellServiceConfigurator, which is set only by CreateCell; calling this first
        /// dereferences null.
        /// </summary>
        public void ConfigureResourceSchedulerUl()
        {
            INrCellSchedulerService _nrcellservice = NrCellServiceConfigurator.NrCellService.GetCellScheduler();

            // Chooses user-defined robust TDD scheduling and sets only the initial UL BWP item:
            // BWP 0, aggregation level 4 and search space 2, which is row 2 of the table below.
            var _nrInitialUeSchedulingRequest = new InitialUeSchedulingReq()
            {
                InitialUeScheduling = new InitialUeScheduling()
                {
                    SchedulingChoice = new InitialUeScheduling.Types.SchedulingChoice
                    {
                        /* By default  -Robust values Configured*/
                        UserDefinedRobustSched = new UserDefinedRobustScheduling()
                        {
                            TddScheduling = new UserDefinedRobustScheduling.Types.TddScheduling()
                            {
                                InitialBwpAssignment = new UserDefinedRobustScheduling.Types.InitialBwpScheduling()
                                {
                                    /* Adding UlItem for NrInitialUeScheduling*/
                                    /*
                                     Note: This may Changed for two step Random Access Procedure - The Table shows currently implemented values from FSW.

                                        Row Index | UlBwpId | AggregationLevel | SearchSpaceId
                                        0         |  0      | 16               | 2
                                        1         |  0      |  8               | 2
                                        2         |  0      |  4               | 2
                                        3         |  0      |  2               | 2
                                        4         |  0      |  1               | 2
                                        5         |  0      |  2               | 1
                                        6         |  0      |  1               | 1
                                        7         |  1      |  4               | 2
                                        8         |  1      |  2               | 2
                                        9         |  1      |  1               | 2

                                    */
                                    UlItem = new UlBwpAssignmentItem()
                                    {
                                        UlBwpId = new BwpId() { Value = 0 }, // Currently value 0 is hardcoded - Required for RAR
                                        AggregationLevel = new AggregationLevel() { Value = AggregationLevel.Types.Enum.N4 }, // Robust (AL = 4)
                                        SearchSpaceId = new SearchSpaceId() { Value = 2 },
                                    }
                                }
                            }
                        }
                    }
                }
            };

            /* Requesting Scheduler for requesting Changes in NR CELL Configuration*/
            _nrcellservice.ConfigureInitialUeScheduling(_nrInitialUeSchedulingRequest);
        }

        /// <summary>
        /// Takes the provider and the cell configuration; the NR settings are derived once here and
        /// never change afterwards.
        /// </summary>
        public NrCell(ILbsCommonServiceProvider commonServiceProvider, ICellConfigurationWithPath<ICellSettingsCommon> cellSettingsCommon)
        {
            // Only the provider is checked here; its absence would break every later signaling
            // call.
            if (commonServiceProvider == null)
            {
                throw new System.ArgumentNullException(nameof(commonServiceProvider), "commonServiceProvider is null in NrCell");
            }
            this.commonServiceProvider = commonServiceProvider;
            // Both the raw configuration and its NR view are exposed, and the request builders
            // read from both.
            CellSettingsCommon = cellSettingsCommon;
            // A direct cast, so CellData that does not implement ICellSettingsNr makes the
            // constructor throw InvalidCastException.
            NrCellSettings = (ICellSettingsNr)CellSettingsCommon.CellData;
        }

        /// <summary>
        /// Property of NrCellServiceConfigurator
        /// </summary>
        public INrCellServiceConfigurator NrCellServiceConfigurator { get; private set; }

        /// <summary>
        /// Cell Settings Common
        /// </summary>
        public ICellConfigurationWithPath<ICellSettingsCommon> CellSettingsCommon { get; }

        /// <summary>
        /// Property to contain information about Nr cell ARFCN
        /// </summary>
        public NrArfcn NrCellArfcn { get; private set; }

        /// <summary>
        /// Cell Settings Nr
        /// </summary>
        public ICellSettingsNr NrCellSettings { get; }

        /// <summary>
        /// Create NR cell in tracking area configurator.
        /// </summary>
        /// <param name="trackingAreaConfigurator">Tracking Area Configurator</param>
        public void CreateCell(ITrackingAreaConfigurator trackingAreaConfigurator)
        {
            // EnableFr2 selects the fixed-parameter FR2 builder; otherwise the request is derived
            // from the cell's band, bandwidth, channel type and SSB spacing.
            DslTrace.Information("CreateNrCell: Configuring NR cell");
            // AddNrCell's return value becomes the configurator that StartCell, StopCell, the
            // scheduler call and the power update all go through.
            NrCellServiceConfigurator = trackingAreaConfigurator.AddNrCell(
                NrCellSettings.EnableFr2 ? CreateCellRequestFr2() : CreateCellRequest());
            // The IMS PDU session behavior is registered on the core network after the cell is
            // added and before it is started.
            UpdateFivegsImsPduSessionEstablishmentBehavior();
        }

        /// <summary>
        /// Start NR Cell
        /// </summary>
        public void StartCell()
        {
            // Network emulation is started before the cell itself is started.
            DslTrace.Debug("Starting NR cell ...");
            commonServiceProvider.SfaAccess.StartNetworkEmulation();
            // Dereferences NrCellServiceConfigurator, so StartCell before CreateCell throws a
            // NullReferenceException here.
            DslTrace.Information("Starting NR Cell. Resource: " +
                NrCellServiceConfigurator.NrCellService.ResourceName);

            //creating temporary timeout
            var timeout = commonServiceProvider.DapiHandle.SetTemporaryTimeout(72000);

            //starting cell
            var response = NrCellServiceConfigurator.NrCellService.StartCell();
            // The temporary 72000 timeout covers only the StartCell call and is disposed before
            // the result is checked.
            timeout.Dispose();
            // Any result code other than None counts as failure and aborts the test, with the What
            // text as the cause.
            if (!response.Code.Value.Equals(Result.Types.Type.None))
            {
                // TestAbortException aborts the test run, so the UL power switch below is skipped
                // after a failed start.
                throw new TestAbortException("Cell creation failed for Lower layer with cause " +
                    response.What.Value);
            }
            // Only after a successful start is the user-defined uplink power set at creation
            // replaced by automatic adjustment.
            SetNrUlAutoAdjustment();
        }

        /// <summary>
        /// Stop NR cell
        /// </summary>
        /// <returns></returns>
        public void StopCell()
        {
            // Like StartCell, this needs the configurator created by CreateCell.
            DslTrace.Information("Stopping NR Cell. Resource: " +
                NrCellServiceConfigurator.NrCellService.ResourceName);
            // The stop result can be null, and that case is handled below.
            var errorCode = NrCellServiceConfigurator.NrCellService.StopCell();
            // Success needs a non-null result whose code is None; a null result also throws, and
            // because ?. yields null the message then ends with an empty cause.
            if ((errorCode != null) && errorCode.Code.Value == Result.Types.Type.None)
            {
                DslTrace.Information("NR Cell '" + NrCellServiceConfigurator.NrCellService.ResourceName +
                    "' stopped");
            }
            else
            {
                throw new TestAbortException("Cell stop failed for Lower layer with cause " +
                    errorCode?.What.Value);
            }
        }

        /// <summary>
        /// Method calculate location and bandwidth for Cell creation required on MRT SAS
        /// </summary>
        /// <param name="bandwidth">Channel Bandwidth</param>
        /// <param name="scs">SubcarrierSpacing</param>
        /// <param name="frequencyRange">Frequency Range</param>
        /// <returns>Calculated Location and Bandwidth</returns>
        private static int CalculateLocationAndBandwidth(NrChannelBandwidth bandwidth, NrSubcarrierSpacing scs, NrFrequencyRange frequencyRange)
        {
            // Encodes a bandwidth part that starts at resource block 0 and spans all n usable
            // blocks, in the RIV form for a 275-block grid; the third argument to
            // UsableResourceBlocks is passed as false. For example, n = 51 takes the first branch
            // and gives 275 * 50 = 13750.
            int n = bandwidth.UsableResourceBlocks(frequencyRange, scs, false);
            // The branch depends on how long the allocation is relative to half the grid.
            if (n - 1 < 137)
            {
                // For short allocations the start (0) adds nothing, so the value is just 275 * (n
                // - 1); for n = 137 that is 37400.
                return 275 * (n - 1);
            }
            else
            return 275 * (275 - n + 1) + 274;
        }

        /// <summary> 
        /// Sets Auto UL Power to NR cells on FSW
        /// </summary>
        private void SetNrUlAutoAdjustment()
        {
            // Requests automatic uplink receiver configuration with the full band as reference
            // source, replacing the UserDefined MaxRms set in CreateCellRequest.
            CellPowerReq cellPowerReq = new CellPowerReq
            {
                Power = new CellPower
                {
                    Ul = new CellUlPower
                    {
                        RxConfig = new CellUlPower.Types.ReceiverConfig
                        {
                            Auto = new CellUlPower.Types.AutomaticReceiverConfig
                            {
                                ReferenceSource = new CellUlPower.Types.AutomaticReceiverConfig.Types.UplinkReferenceSource
                                {
                                    Value = CellUlPower.Types.AutomaticReceiverConfig.Types.UplinkReferenceSource.Types.Enum.FullBand,
                                }
                            }
                        }
                    }
                }
            };
            // Goes through the cell service, so it needs a created and started cell.
            NrCellServiceConfigurator.NrCellService.SetCellPower(cellPowerReq);
            // Called straight after the power request with an empty PendingModificationsReq on the
            // core network AS configurator.
            commonServiceProvider.SignalingAccess.CoreNetworkConfigurator.As.ActivatePendingModifications(new PendingModificationsReq());
        }

        /// <summary>
        /// Builds the FR1 or FR2 cell request from the configured band, bandwidth, channel type and
        /// SSB spacing, and sets NrCellArfcn on the way.
        /// </summary>
        private CreateCellReq CreateCellRequest()
        {
            DslReport.Information(string.Format(
                "Create NR Cell [CellId:{0}, Band: {1}]",
                CellSettingsCommon.CellId, CellSettingsCommon.Band));

            DslTrace.Information("CreateNrCell: Building CreateCellRequest ...");
            // The request starts empty; each block below fills one part of it: the physical cell
            // ID, the frequency band and the power.
            CreateCellReq createCell = new CreateCellReq();

            createCell.PhysicalCellId = new PhysicalCellId()
            {
                Value = NrCellSettings.PhysicalCellId
            };

            // NrArfcn.Create derives point A, SSB and CORESET data from the cell settings; the
            // result is kept in NrCellArfcn because the fields below read its CORESET, SSB and
            // point A values.
            NrCellArfcn = NrArfcn.Create(
                (NrBand)CellSettingsCommon.ChannelNumber.Band,
                CellSettingsCommon.AsNr.Bandwidth,
                CellSettingsCommon.AsNr.ChannelType,
                CellSettingsCommon.AsNr.SsbScs);

            // A second NrArfcn is built from the point A ARFCNs of the first, with the bandwidth
            // passed twice; it is used only to produce the frequency range below.
            var arfcn = new NrArfcn(
                (NrBand)CellSettingsCommon.ChannelNumber.Band,
                CellSettingsCommon.AsNr.Bandwidth,
                CellSettingsCommon.AsNr.Bandwidth,
                NrCellArfcn.UplinkPointA.Arfcn.ToSriInt32Type().Value,
                NrCellArfcn.DownlinkPointA.Arfcn.ToSriInt32Type().Value,
                NrCellArfcn.UplinkPointA,
                NrCellArfcn.DownlinkPointA,
                NrCellArfcn.Ssb,
                NrCellArfcn.CoreSet);

            // CORESET#0 index comes from the computed ARFCN data, search space zero is fixed at 0,
            // and the SSB offset to point A and subcarrier offset come from the same data.
            createCell.Band = new CellFrequencyBand
            {
                CoresetAndSearchSpaceZero = new CoresetAndSearchSpaceZero
                {
                    ControlResourceZero = new UInt32Value { Value = (uint)NrCellArfcn.CoreSet.CoreSetZeroIndex },
                    SearchSpaceZero = new UInt32Value { Value = 0 }
                },
                Ssb = new CellFrequencyBand.Types.SsbConfig
                {
                    OffsetToPointA = new UInt32Value { Value = (uint)NrCellArfcn.Ssb.OffsetToPointA },
                    SsbSubcarrierOffset = new UInt32Value { Value = (uint)NrCellArfcn.Ssb.KSsb },
                },
                FrequencyRange = arfcn.ToSriFrequencyRange(),
            };

            // Downlink SSB EPRE and the expected uplink RMS level come from the NR settings;
            // StartCell later swaps the uplink part for automatic mode.
            createCell.Power = new CellPower
            {
                Dl = new CellDlPower()
                {
                    TxConfig = new CellDlPower.Types.TransmitterConfig()
                    {
                        SsbEpre = new PowerLevel { Value = NrCellSettings.DownlinkPower.Value },
                    },
                },
                Ul = new CellUlPower()
                {
                    RxConfig = new CellUlPower.Types.ReceiverConfig()
                    {
                        UserDefined = new CellUlPower.Types.UlExpectedPowerConfig()
                        {
                            MaxRms = new PowerLevel { Value = NrCellSettings.UplinkPower.Value },
                        },
                    }
                }
            };

            // The band group is classified by substring of its string form: names containing "FR1"
            // take this branch, and every other name is handled as FR2.
            if (CellSettingsCommon.AsNr.BandGroup.ToString().Contains("FR1"))
            {
                // The RIV uses the SSB subcarrier spacing as the BWP spacing, with FR1 usable
                // block counts.
                Riv _rivValue = new Riv()
                {
                    Value = (uint)CalculateLocationAndBandwidth(CellSettingsCommon.AsNr.Bandwidth, CellSettingsCommon.AsNr.SsbScs, NrFrequencyRange.Fr1)
                };
                // One BWP definition is built once and used for downlink and, in FDD, also for
                // uplink.
                CellFrequencyBand.Types.Fr1.Types.DlCommonBwp dlBwp = new CellFrequencyBand.Types.Fr1.Types.DlCommonBwp()
                {
                    GenericParameters = new CellFrequencyBand.Types.Fr1.Types.Bwp()
                    {
                        LocationAndBandwidth = new CellFrequencyBand.Types.LocationAndBandwidth()
                        {
                            FrequencyAllocation = new FrequencyAllocation()
                            {
                                Riv = _rivValue
                            }
                        }
                    }
                };
                // "FDD_FR1" is tested before "TDD_FR1"; a name matching neither falls through to
                // the error report.
                if (CellSettingsCommon.AsNr.BandGroup.ToString().Contains("FDD_FR1"))
                {
                    // Uplink reuses the same GenericParameters instance, so both initial BWPs
                    // share one location and bandwidth.
                    createCell.Band.FrequencyRange.Fr1.Fdd.InitialDlBwp = dlBwp;
                    createCell.Band.FrequencyRange.Fr1.Fdd.InitialUlBwp = new CellFrequencyBand.Types.Fr1.Types.UlCommonBwp()
                    {
                        GenericParameters = dlBwp.GenericParameters
                    };
                }
                else if (CellSettingsCommon.AsNr.BandGroup.ToString().Contains("TDD_FR1"))
                {
                    // In TDD only the downlink BWP is set; the common pattern uses 5 ms
                    // periodicity with 7 DL slots, 6 DL symbols, 2 UL slots and 4 UL symbols,
                    // referenced to 60 kHz.
                    createCell.Band.FrequencyRange.Fr1.Tdd.InitialDlBwp = dlBwp;
                    createCell.Band.FrequencyRange.Fr1.Tdd.TddConfigCommon = new TddConfigSignaling()
                    {
                        Pattern1 = new TddPattern()
                        {
                            // TDD tdd-UL-DL-ConfigurationCommon
                            // Also for SSB less Cell TDD-UL-DL-ConfigurationCommon configuration is needed
                            Periodicity = new DlUlTransmissionPeriodicity
                            {
                                Value = DlUlTransmissionPeriodicity.Types.Enum.SlOt5P0D,
                            },
                            NrOfDlSlots = new UInt32Value { Value = 7 },
                            NrOfDlSymbols = new UInt32Value { Value = 6 },
                            NrOfUlSlots = new UInt32Value { Value = 2 },
                            NrOfUlSymbols = new UInt32Value { Value = 4 }
                        },
                        ReferenceSubcarrierSpacing = new SubcarrierSpacing
                        {
                            Value = SubcarrierSpacing.Types.Enum.N60
                        },
                    };
                }
                else
                {
                    // Only reported: the request is still returned, with no initial BWP set.
                    DslReport.Error(" Invalid FR1 BandGroup");
                }
            }
            else
            {
                // The FR2 path computes the RIV with FR2 usable block counts from the same
                // bandwidth and SSB spacing.
                Riv _rivValue = new Riv()
                {
                    Value = (uint)CalculateLocationAndBandwidth(CellSettingsCommon.AsNr.Bandwidth,
                     CellSettingsCommon.AsNr.SsbScs, NrFrequencyRange.Fr2)
                };
                // Only the FR2 TDD initial downlink BWP is set in this path; no TDD pattern is
                // configured.
                createCell.Band.FrequencyRange.Fr2.Tdd.InitialDlBwp = new CellFrequencyBand.Types.Fr2.Types.DlCommonBwp()
                {                                             
                    GenericParameters = new CellFrequencyBand.Types.Fr2.Types.Bwp()
                    {
                        LocationAndBandwidth = new CellFrequencyBand.Types.LocationAndBandwidth()
                        {
                            FrequencyAllocation = new FrequencyAllocation()
                            {
                                Riv = _rivValue
                            }
                        }
                    }
                };
            }

            // The PCI, band and power are set here; the caller passes the request to AddNrCell.
            return createCell;
        }

        /// <summary>
        /// This method create FR2 cell
        /// Please make sure band configuration NrBand automation and Nr Band enum value and MS4 band configuration are in sync.
        /// </summary>
        /// <returns></returns>
        private CreateCellReq CreateCellRequestFr2()
        {
            // FR2 cells ignore the configured bandwidth and spacing and always use 100 MHz,
            // TddType_2 and 120 kHz.
            DslTrace.Information("CreateNrCell: Building Fr2 CreateCellRequest ...");
            // Only N260 and N261 have a builder; any other FR2 band throws, which makes CreateCell
            // fail before a cell is added.
            CreateCellReq createCell;

            // The band comes from Fr2Band in the NR settings, not from the common channel number
            // used by the FR1 path.
            if (NrCellSettings.Fr2Band == NrBand.N260)
            {
                DslReport.Information("Applying NrBand 260 adaptation");
                this.NrCellArfcn = NrArfcn.Create(NrBand.N260, NrChannelBandwidth.MHz100, ChannelType.TddType_2, NrSubcarrierSpacing.KHz120);
                // The band-specific builder on NrArfcn supplies the whole base request; the fields
                // below overwrite or add to it.
                createCell = this.NrCellArfcn.BuildFr2CreateCellN260();
            }
            else if (NrCellSettings.Fr2Band == NrBand.N261)
            {
                DslReport.Information("Applying NrBand 261 adaptation");
                this.NrCellArfcn = NrArfcn.Create(NrBand.N261, NrChannelBandwidth.MHz100, ChannelType.TddType_2, NrSubcarrierSpacing.KHz120);
                createCell = this.NrCellArfcn.BuildFr2CreateCellN261();
            }
            else
            {
                // NotImplementedException is not caught here, so it reaches the caller of
                // CreateCell.
                throw new NotImplementedException("NR Band not implemented yet");
            }
            // The logged band comes from the computed ARFCN, not from the common settings.
            DslReport.Information(string.Format(
                "Create NR Cell [CellId:{0}, Band: {1}]",
                CellSettingsCommon.CellId, this.NrCellArfcn.Band));
            // Ndl and Nul are logged as the point-A-based downlink and uplink ARFCNs.
            DslTrace.Information("Point A based ARFCN - DL ARFCN : " + this.NrCellArfcn.Ndl + " UL ARFCN : " + this.NrCellArfcn.Nul);
            // The PCI is set after the builder, so it replaces whatever the builder put there.
            createCell.PhysicalCellId = new PhysicalCellId()
            {
                Value = NrCellSettings.PhysicalCellId
            };
            // A fresh TDD config replaces any the builder set, and Pattern1 must be enabled before
            // its fields are written.
            createCell.Band.FrequencyRange.Fr2.Tdd.TddConfigCommon = new TddConfigSignaling();

            createCell.Band.FrequencyRange.Fr2.Tdd.TddConfigCommon.EnableTddPattern(NrTddTranslationExtensions.TddPatternType.Pattern1);
            // 0.625 ms periodicity with the same 7/6/2/4 slot and symbol counts that the FR1 TDD
            // pattern uses.
            createCell.Band.FrequencyRange.Fr2.Tdd.TddConfigCommon.Pattern1.Periodicity = DlUlTransmissionPeriodicity.Types.Enum.Ms0P625;
            createCell.Band.FrequencyRange.Fr2.Tdd.TddConfigCommon.Pattern1.NrOfDlSlots = new UInt32Value { Value = 7 };
            createCell.Band.FrequencyRange.Fr2.Tdd.TddConfigCommon.Pattern1.NrOfDlSymbols = new UInt32Value { Value = 6 };
            createCell.Band.FrequencyRange.Fr2.Tdd.TddConfigCommon.Pattern1.NrOfUlSlots = new UInt32Value { Value = 2 };
            createCell.Band.FrequencyRange.Fr2.Tdd.TddConfigCommon.Pattern1.NrOfUlSymbols = new UInt32Value { Value = 4 };


            // Returned to CreateCell, which hands it to AddNrCell.
            return createCell;
        }

        /// <summary>
        /// Creates the IMS PDU session establishment behavior
        /// </summary>
        private void UpdateFivegsImsPduSessionEstablishmentBehavior()
        {
            // The behavior is filtered on this data network name, so it applies to PDU session
            // establishments for "ims".
            string dnn = "ims";
            // Create NR DefaultBehavior
            FivegsPduSessionEstablishmentBehaviorRequest pduSessionEstablishment = new FivegsPduSessionEstablishmentBehaviorRequest()
            {
                Choice = new FivegsPduSessionEstablishmentBehavior()
                {
                    Filter = new FivegsBehaviorPdnFilter()
                    {
                        DataNetworkName = dnn.ToSriStringUtf8Type()
                    },
                    Establishment = new FivegsPduSessionEstablishmentProcedure()
                    {
                        EstablishmentRequest = new FivegsPduSessionEstablishment(),
                    }
                }
            };
            // Adds a single QoS flow with user-allocated ID 5 and 5QI 5, logging user-plane PDUs
            // in both directions.
            pduSessionEstablishment.Choice.Establishment.EstablishmentRequest.QosFlow.Add(new FivegsPduSessionEstablishmentQosFlows()
            {
                Create = new FivegsQosFlowCreate()
                {
                    QosFlowId = new FivegsQosFlowIdAllocation()
                    {
                        UserAllocatedIdentifier = new FivegsQosFlowValue()
                        {
                            Value = 5 //This QoSflow identifer is required by FSW
                        }
                    },
                    Config = new FivegsQosFlowConfig()
                    {
                        QosFlowDescription = new Sm5gQosFlowDescription()
                        {
                            Fiveqi = new FivegsQi()
                            {
                                Value = FivegsQi.Types.Enum._5 //by default 5QI number 5 and thus the block for QoSflow id 5 contain IMS parameter per UE
                            }
                        },
                    },
                    UplaneLogging = new UplaneLogging()
                    {
                        UplinkLogging = UplaneLoggingLevel.Types.Enum.Pdu,
                        DownlinkLogging = UplaneLoggingLevel.Types.Enum.Pdu
                    },
                }
            });

            // Create general PDU Session Establishment behavior
            BehaviorRequest initial5GsPduSessionEstablishmentBehavior = new BehaviorRequest()
            {
                FivegsPduSessionEstablishment = pduSessionEstablishment
            };
            // Registered as a non-persistent behavior through the 5GS NAS behavior service of the
            // core network configurator.
            commonServiceProvider.SignalingAccess.CoreNetworkConfigurator.FivegsNasBehaviorConfigurator.FivegsNasBehaviorService.CreateBehavior(new CreateBehaviorRequest()
            {
                Behavior = initial5GsPduSessionEstablishmentBehavior,
                PersistentBehavior = new BoolValue { Value = false },
            });
        }
    }
}
