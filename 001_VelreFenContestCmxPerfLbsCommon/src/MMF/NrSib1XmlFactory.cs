/*
 * Builds a SIB1 rule from an XML template in DefaultXMLs. It rewrites the DL and UL frequency info
 * and the initial BWPs of its serving cell config from the given cell settings. Both directions
 * get the same band, carrier bandwidth and BWP location, and UL point A comes from Nul. The result
 * is serialized with ToMmfRule(true), targeting Dlr in Loop mode.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using static Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;
using System;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class NrSib1XmlFactory : IMmfRuleRequest
    {
        public NrSib1XmlFactory(string xmlfile, ICellConfigurationWithPath<ICellSettingsCommon> cellSettingsCommon)
        {
            // Only cellSettingsCommon is null-checked here.
            if (cellSettingsCommon == null)
                throw new ArgumentNullException(nameof(cellSettingsCommon), "cellSettingsCommon is null in NrSib1XmlFactory");
            var xmlDoc = MmfHelper.LoadXml(xmlfile);
            // The as cast yields null when the template holds another message type, and then the
            // edits below are skipped.
            var sib1 = xmlDoc.ToNrRrcAsn1Object() as mddb_nrrrcasn1._SIB1;
            if (sib1 != null)
            {
                var serveCellConfigCommon = sib1.servingCellConfigCommon;
                var downLinkConfigCommon = serveCellConfigCommon.downlinkConfigCommon;
                var uplinkConfigCommon = serveCellConfigCommon.uplinkConfigCommon;
                // CellData must implement ICellSettingsNr, or this cast throws
                // InvalidCastException.
                var nrCellSettings = (ICellSettingsNr)cellSettingsCommon.CellData;
                var channelNumber = cellSettingsCommon.ChannelNumber;
                var freqBand = channelNumber.Band.BandNumber;
                // The band number is written to freqBandIndicatorNR of the first band list entry,
                // both here and for UL below.
                downLinkConfigCommon.frequencyInfoDL.frequencyBandList
                    .value(0).freqBandIndicatorNR.set(freqBand);
                downLinkConfigCommon.frequencyInfoDL.offsetToPointA.set((int)nrCellSettings.AbsoluteFrequencyPointA);
                // MaxNrPrb sets the first SCS entry's carrier bandwidth for DL and again for UL,
                // so the two stay equal.
                downLinkConfigCommon.frequencyInfoDL.scs_SpecificCarrierList.value(0).carrierBandwidth.set(nrCellSettings.MaxNrPrb);
                // LocationAndBandwidth is cast to int and used for both initial BWPs.
                downLinkConfigCommon.initialDownlinkBWP.genericParameters.locationAndBandwidth.set((int)nrCellSettings.LocationAndBandwidth);
                uplinkConfigCommon.frequencyInfoUL.frequencyBandList.value(0).freqBandIndicatorNR.set(freqBand);
                // UL point A is set from the UL channel number Nul.
                uplinkConfigCommon.frequencyInfoUL.absoluteFrequencyPointA.set(channelNumber.Nul);
                uplinkConfigCommon.frequencyInfoUL.scs_SpecificCarrierList.value(0).carrierBandwidth.set(nrCellSettings.MaxNrPrb);
                uplinkConfigCommon.initialUplinkBWP.genericParameters.locationAndBandwidth.set((int)nrCellSettings.LocationAndBandwidth);
            }
            this.MmfRule = sib1.ToMmfRule(true);
            this.ApplyOn = MmrApplyOn.Dlr;
            this.MmrMode = MmrMode.Loop;
        }
        public MmrMode MmrMode { get; set; }

        public MmrApplyOn ApplyOn { get; set; }

        public string MmfRule { get; set; }
    }
}
