/*
 * Builds an RRC reconfiguration rule from an XML template in DefaultXMLs. It overwrites the
 * frequency parts of the secondary cell group's serving cell config with resolved cell settings.
 * The template passes through MmfHelper.LoadXml and then ToNrRrcAsn1Object. DL and UL share the
 * same band, carrier bandwidth and BWP location, but each takes its own point A, from Ndl or Nul.
 * The result is serialized with ToMmfRule(true), targeting Dlr in Loop mode.
 */
using System;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using static Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class NrRrcReconfigXmlFactory : IMmfRuleRequest
    {
        public NrRrcReconfigXmlFactory(string xmlfile, ICellConfigurationChannelResolved<ICellSettingsCommon> cellSettingsCommon)
        {
            // Only cellSettingsCommon is null-checked here.
            if (cellSettingsCommon == null)
                throw new ArgumentNullException(nameof(cellSettingsCommon), "cellSettingsCommon is null in NrRrcReconfigXmlFactory");
            var xmlDoc = MmfHelper.LoadXml(xmlfile);
            // The as cast yields null when the template holds a different message type, and then
            // every frequency edit below is skipped.
            var rrcReconfiguration = xmlDoc.ToNrRrcAsn1Object() as mddb_nrrrcasn1._RRCReconfiguration;
            // CellData must implement ICellSettingsNr, or this cast throws InvalidCastException.
            // nrCellSettings and csNr below refer to the same object.
            var nrCellSettings = (ICellSettingsNr)cellSettingsCommon.CellData;
            var channelNumber = cellSettingsCommon.ChannelNumber;
            var freqBand = channelNumber.Band.BandNumber; 
            var csNr = (ICellSettingsNr)cellSettingsCommon.CellData;
            if (rrcReconfiguration != null)
            {
                var servingCellConfigCommon = rrcReconfiguration.criticalExtensions.rrcReconfiguration.secondaryCellGroup.CONTAINING_CellGroupConfig.spCellConfig.reconfigurationWithSync.spCellConfigCommon;
                var frequencyInfoDl = servingCellConfigCommon.downlinkConfigCommon.frequencyInfoDL;
                var frequencyInfoUl = servingCellConfigCommon.uplinkConfigCommon.frequencyInfoUL;
                // AbsoluteFrequencySSB and LocationAndBandwidth are cast to int for the setters.
                frequencyInfoDl.absoluteFrequencySSB.set((int)csNr.AbsoluteFrequencySSB);
                // The band number goes into the first entry of both the DL and UL band lists.
                frequencyInfoDl.frequencyBandList.value(0).set(freqBand);
                frequencyInfoDl.absoluteFrequencyPointA.set(channelNumber.Ndl);
                // MaxNrPrb sets the carrier bandwidth of the first SCS entry in both directions,
                // so DL and UL always share one width.
                frequencyInfoDl.scs_SpecificCarrierList.value(0).carrierBandwidth.set(nrCellSettings.MaxNrPrb);
                servingCellConfigCommon.downlinkConfigCommon.initialDownlinkBWP.genericParameters.locationAndBandwidth.set((int)nrCellSettings.LocationAndBandwidth);
                frequencyInfoUl.frequencyBandList.value(0).set(freqBand);
                // UL point A is taken from Nul.
                frequencyInfoUl.absoluteFrequencyPointA.set(channelNumber.Nul);
                frequencyInfoUl.scs_SpecificCarrierList.value(0).carrierBandwidth.set(nrCellSettings.MaxNrPrb);
                servingCellConfigCommon.uplinkConfigCommon.initialUplinkBWP.genericParameters.locationAndBandwidth.set((int)nrCellSettings.LocationAndBandwidth);
            }
            this.MmfRule = rrcReconfiguration.ToMmfRule(true);
            this.ApplyOn = MmrApplyOn.Dlr;
            this.MmrMode = MmrMode.Loop;
        }

        public MmrMode MmrMode { get; set; }

        public MmrApplyOn ApplyOn { get; set; }

        public string MmfRule { get; set; }
    }
}
