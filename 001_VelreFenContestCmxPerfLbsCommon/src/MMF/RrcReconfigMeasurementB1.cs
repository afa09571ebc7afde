using System;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Config;
using SubCarrierSpacing = Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Nr.Pubsub.CellFrequencyBandPub.Types.Fr1.Types.SubCarrierSpacing;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Cell.NR;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Nr;
using VelreFen.Mrt.DeviceApi.Services.Testenvironment.Signaling.Sri.Rat.Nr.Config;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    /// <summary>
    ///     This MMF rule adds an NR measurement object with event B1 or periodic reporting
    ///     to the RRC connection reconfiguration.
    /// </summary>
    public class RrcReconfigMeasurementB1 : IMmfRuleRequest
    {
        /// <summary>
        /// Builds a single RRC connection reconfiguration carrying one NR measurement object, one
        /// report config and one measurement ID that link them. The result is stored as an MMF rule
        /// string applied on uplink.
        /// </summary>
        public RrcReconfigMeasurementB1(NrCell nrCell, bool periodicReport = false, bool infiniteReport = false)
        {
            var nrCellCfg = nrCell.NrCellServiceConfigurator.NrCellService;

            var msg = mddb_lterrcasn1._RRCConnectionReconfiguration.factory();
            var measConfig = msg.criticalExtensions.c1.rrcConnectionReconfiguration_r8.measConfig;

            // Exactly one measurement object is added, so index 0 is the only valid slot and the
            // measurement ID below points at object 1.
            measConfig.measObjectToAddModList.setElementCount(1);
            measConfig.measObjectToAddModList.value(0).measObject.setActive_measObjectNR_r15();
            // ARFCN for target cell SSB frequency
            measConfig.measObjectToAddModList.value(0).measObject.measObjectNR_r15.carrierFreq_r15.Set(
                NrArfcn.GetChannelNumber(nrCell.NrCellArfcn.Ssb.Frequency));
            // No offset for subframe number of the first DL slot
            measConfig.measObjectToAddModList.value(0).measObject.measObjectNR_r15.rs_ConfigSSB_r15
                .measTimingConfig_r15.periodicityAndOffset_r15.sf5_r15.Set(0);
            // SSB duration with sf5 for 5ms 
            measConfig.measObjectToAddModList.value(0).measObject.measObjectNR_r15.rs_ConfigSSB_r15
                .measTimingConfig_r15.ssb_Duration_r15.Set(
                    mddb_lterrcasn1._MTC_SSB_NR_r15._IC_f612_.sf5);
            var isFr2 = nrCell.NrCellServiceConfigurator.CreatedCellReq.Band.FrequencyRange.ChoiceCase ==
                        CellFrequencyBand.Types.FrequencyRange.ChoiceOneofCase.Fr2;
            // SSB subcarrier spacing used for RRM measurement; an FR2 cell has no FR1 part and uses 120 kHz
            measConfig.measObjectToAddModList.value(0).measObject.measObjectNR_r15.rs_ConfigSSB_r15
                .subcarrierSpacingSSB_r15.Set(
                    isFr2
                        ? mddb_lterrcasn1._RS_ConfigSSB_NR_r15._IC_f1623_.kHz120
                        : nrCellCfg.GetCellFrequencyBand().FrequencyRange.Fr1.SubcarrierSpacingCommon.Value ==
                    SubCarrierSpacing.Types.Enum.Enum15khz
                        ? mddb_lterrcasn1._RS_ConfigSSB_NR_r15._IC_f1623_.kHz15
                        : mddb_lterrcasn1._RS_ConfigSSB_NR_r15._IC_f1623_.kHz30);
            // Referring to the quantity configurations that are default and not configured in our test cases
            measConfig.measObjectToAddModList.value(0).measObject.measObjectNR_r15.quantityConfigSet_r15.Set(1);

            // Frequency band to be measured
            measConfig.measObjectToAddModList.value(0).measObject.measObjectNR_r15.Extension_Addition_Group
                .bandNR_r15.setup.Activate();

            // FR2 cells take the band number from the created cell request's TDD band indicator.
            // Every other range falls back to the test plan band number, which assumes the cell
            // settings can be cast to an NR test plan configuration.
            if (isFr2)
                measConfig.measObjectToAddModList.value(0).measObject.measObjectNR_r15.Extension_Addition_Group
                    .bandNR_r15.setup.Set((int)nrCell.NrCellServiceConfigurator.CreatedCellReq.Band.FrequencyRange.Fr2
                        .Tdd.Fbi.Value);
            else
                measConfig.measObjectToAddModList.value(0).measObject.measObjectNR_r15.Extension_Addition_Group
                    .bandNR_r15.setup.Set(((INrCellConfigurationTestplan)((ITestplanCellConfiguration<ICellSettingsCommon>)nrCell.CellSettingsCommon).AsNr).Band
                        .BandNumber);

            // Periodic and event B1 triggers are mutually exclusive choices of the same trigger
            // type, so only one branch may set it.
            if (periodicReport)
            {
                // Periodic reporting
                measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.triggerType
                    .setActive_periodical();
                // Purpose 0 selects the first value of the purpose enumeration.
                measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.triggerType.periodical
                    .purpose.Set(
                        0); // purpose: Reports measurements for which the reporting criterion is fulfilled and that can be included in a MeasurementReport message (i.e. not triggered by a MeasConfig change).
            }
            else
            {
                // Event B1 reporting - UE sends reporting when neighbour SSB RSRP > b1_ThresholdNR_r15 but not on cell leaving.
                measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.triggerType.event_
                    .eventId.eventB1_NR_r15.b1_ThresholdNR_r15.nr_RSRP_r15.Set(40);
                // With report on leave disabled, the UE reports only when a cell enters the B1
                // condition.
                measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.triggerType.event_
                    .eventId.eventB1_NR_r15.reportOnLeave_r15.Set(false);
                // Zero hysteresis and zero time to trigger make the UE report as soon as the
                // threshold is crossed.
                measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.triggerType.event_
                    .hysteresis.Set(0); // Default
                measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.triggerType.event_
                    .timeToTrigger.Set(0);
            }

            // Configure to report up to 6 strongest cells.
            measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.maxReportCells.Set(6);
            // Measurement report at 2048 ms interval
            measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.reportInterval.Set(
                mddb_lterrcasn1._ReportInterval.ms2048);
            //Number of reports sent by the UE
            if (infiniteReport)
                measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.reportAmount.Set(
                    mddb_lterrcasn1._ReportConfigEUTRA._IC_f1651_.infinity);
            else
                measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.reportAmount.Set(
                    mddb_lterrcasn1._ReportConfigEUTRA._IC_f1651_.r2);
            // configure elements included in reports for which the report configuration is associated as 'ss-RSRP and ss-RSRQ'
            measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.Extension_Addition_Group_7
                .reportQuantityCellNR_r15.ss_rsrp.Set(true);
            // Reports carry RSRP and RSRQ; SINR is explicitly excluded.
            measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.Extension_Addition_Group_7
                .reportQuantityCellNR_r15.ss_rsrq.Set(true);
            measConfig.reportConfigToAddModList.value(0).reportConfig.reportConfigInterRAT.Extension_Addition_Group_7
                .reportQuantityCellNR_r15.ss_sinr.Set(false);
            // The measurement gap is switched on with gap pattern 0 at offset 0 so the UE can
            // measure the NR frequency.
            measConfig.measGapConfig.Activate();
            measConfig.measGapConfig.setActive_setup();
            measConfig.measGapConfig.setup.gapOffset.setActive_gp0();
            measConfig.measGapConfig.setup.gapOffset.gp0.Set(0);
            // Measurement ID 1 ties object 1 to report config 1; these IDs must match the single
            // entries configured above.
            measConfig.measIdToAddModList.value(0).measId.Set(1);
            measConfig.measIdToAddModList.value(0).measObjectId.Set(1);
            measConfig.measIdToAddModList.value(0).reportConfigId.Set(1);
            // MmrMode and ApplyOn must be set together with the rule, because the consumer reads
            // all three.
            MmfRule = msg.ToMmfRule(false);
            MmrMode = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode.NotSet;
            ApplyOn = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn.OnUplink;
        }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }

        public Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }

        public string MmfRule { get; set; }
    }
}
