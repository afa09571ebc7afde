/*
 * Picks a channel bandwidth for an LTE band from a fixed table. Bands in the table get their
 * listed value, and every other band gets 5 MHz.
 */
using System.Collections.Generic;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanFileContentBusiness;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.LTE;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Config
{
    public class LteBandwidthPerCellProvider : IBandwidthPerBandProvider
    {
        /// <summary>
        /// Lookups match keys by the band objects' equality, so a band passed in must compare equal
        /// to one of these LteBand entries. FDD 11, 13, 18 and 20 map to 10 MHz, and TDD 38 to 42
        /// map to 20 MHz.
        /// </summary>
        private readonly Dictionary<IBand, ChannelBandwidth> bandwidthPerBand = new Dictionary<IBand, ChannelBandwidth>
        {
            {LteBand.Fdd11, ChannelBandwidth.MHz10},
            {LteBand.Fdd13, ChannelBandwidth.MHz10},
            {LteBand.Fdd18, ChannelBandwidth.MHz10},
            {LteBand.Fdd20, ChannelBandwidth.MHz10},
            {LteBand.Tdd38, ChannelBandwidth.MHz20},
            {LteBand.Tdd39, ChannelBandwidth.MHz20},
            {LteBand.Tdd40, ChannelBandwidth.MHz20},
            {LteBand.Tdd41, ChannelBandwidth.MHz20},
            {LteBand.Tdd42, ChannelBandwidth.MHz20},
        };

        public Frequency GetBandwidthForBand(IBand band, ISet<Frequency> availableBandwidth)
        {
            // A band missing from the table, such as FDD band 3, falls back to 5 MHz.
            return bandwidthPerBand.TryGetValue(band, out var bandwidth)
                ? bandwidth
                : ChannelBandwidth.MHz5;
        }
    }
}
