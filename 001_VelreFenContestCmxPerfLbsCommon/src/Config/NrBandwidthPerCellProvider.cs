/*
 * Looks up a fixed channel bandwidth for each NR band from a table built when the provider is
 * constructed. Bands missing from the table get 20 MHz. The result depends only on which band is
 * passed and on the table's contents.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Config
{
    using System.Collections.Generic;
    using CommonTypes;
    using Interfaces.TestcaseInformation.TestplanEditor;
    using Technologies.Nr;

    public class NrBandwidthPerCellProvider : IBandwidthPerBandProvider
    {
        public Frequency GetBandwidthForBand(IBand band, ISet<Frequency> availableBandwidth)
        {
            // The lookup uses the dictionary's default equality comparer for IBand. For example,
            // NrBand.N41 returns MHz60 and N12 returns MHz10, while any band absent from the table
            // falls back to MHz20.
            return bandwidthPerBand.TryGetValue(band, out var bandwidth) ? bandwidth : NrChannelBandwidth.MHz20;
        }

        /// <summary>
        /// There are 35 entries, ranging from 5 MHz (N51, N76) to 200 MHz (N258, N260, N261). Each
        /// band may appear only once, because the collection initializer calls Add and a duplicate
        /// key throws ArgumentException when the provider is constructed.
        /// </summary>
        private readonly Dictionary<IBand, NrChannelBandwidth> bandwidthPerBand = new Dictionary<IBand, NrChannelBandwidth>
        {
            {NrBand.N1, NrChannelBandwidth.MHz15},
            {NrBand.N2, NrChannelBandwidth.MHz15},
            {NrBand.N3, NrChannelBandwidth.MHz15},
            {NrBand.N5, NrChannelBandwidth.MHz15},
            {NrBand.N7, NrChannelBandwidth.MHz15},
            {NrBand.N8, NrChannelBandwidth.MHz15},
            {NrBand.N12, NrChannelBandwidth.MHz10},
            {NrBand.N20, NrChannelBandwidth.MHz15},
            {NrBand.N25, NrChannelBandwidth.MHz15},
            {NrBand.N28, NrChannelBandwidth.MHz15},
            {NrBand.N34, NrChannelBandwidth.MHz10},
            {NrBand.N38, NrChannelBandwidth.MHz15},
            {NrBand.N39, NrChannelBandwidth.MHz20},
            {NrBand.N40, NrChannelBandwidth.MHz30},
            {NrBand.N41, NrChannelBandwidth.MHz60},
            {NrBand.N50, NrChannelBandwidth.MHz20},
            {NrBand.N51, NrChannelBandwidth.MHz5},
            {NrBand.N66, NrChannelBandwidth.MHz20},
            {NrBand.N70, NrChannelBandwidth.MHz15},
            {NrBand.N71, NrChannelBandwidth.MHz10},
            {NrBand.N75, NrChannelBandwidth.MHz15},
            {NrBand.N76, NrChannelBandwidth.MHz5},
            {NrBand.N77, NrChannelBandwidth.MHz50},
            {NrBand.N78, NrChannelBandwidth.MHz50},
            {NrBand.N79, NrChannelBandwidth.MHz60},
            {NrBand.N80, NrChannelBandwidth.MHz20},
            {NrBand.N81, NrChannelBandwidth.MHz15},
            {NrBand.N82, NrChannelBandwidth.MHz15},
            {NrBand.N83, NrChannelBandwidth.MHz15},
            {NrBand.N84, NrChannelBandwidth.MHz15},
            {NrBand.N86, NrChannelBandwidth.MHz20},
            {NrBand.N257, NrChannelBandwidth.MHz100},
            {NrBand.N258, NrChannelBandwidth.MHz200},
            {NrBand.N260, NrChannelBandwidth.MHz200},
            {NrBand.N261, NrChannelBandwidth.MHz200}
        };
    }
}
