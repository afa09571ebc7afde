// Stand-in for the test platform's test plan editor: one planned test cell, with the band and bandwidth it resolves to.
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.Platform
{
    public enum CellRat
    {
        Lte,
        Nr
    }

    public class CellPlan : ICellConfiguratorLte, ICellConfiguratorNr, IRndCellConfiguratorLte, IRndCellConfiguratorNr
    {
        private readonly ICellScenarioConfiguratorPerCellSetup scenario;
        private readonly List<Frequency> bandwidths = new List<Frequency>();
        private Func<LteBand, bool> lteFilter;
        private Func<NrBand, bool> nrFilter;
        private bool rndBandFilter;

        internal CellPlan(int index, CellRat rat, ICellScenarioConfiguratorPerCellSetup scenario)
        {
            Index = index;
            Rat = rat;
            this.scenario = scenario;
        }

        public int Index { get; }

        public CellRat Rat { get; }

        public IBandwidthPerBandProvider BandwidthProvider { get; private set; }

        public IReadOnlyList<Frequency> Bandwidths => bandwidths;

        public Frequency PreferredBandwidth { get; private set; }

        public bool HasBandFilter => lteFilter != null || nrFilter != null;

        public bool RndAllBandwidths { get; private set; }

        public bool RndChannelTypeLowMidHigh { get; private set; }

        IRndCellConfiguratorLte ICellConfiguratorLte.Rnd => this;

        IRndCellConfiguratorNr ICellConfiguratorNr.Rnd => this;

        /// <summary>The first band of the technology the band filter lets through.</summary>
        public IBand ResolveBand()
        {
            IBand band = Rat == CellRat.Lte
                ? LteBand.All.FirstOrDefault(x => lteFilter == null || lteFilter(x))
                : (IBand)NrBand.All.FirstOrDefault(x => nrFilter == null || nrFilter(x));
            if (band == null)
            {
                throw new InvalidOperationException($"The band filter of test cell {Index} ({Rat}) lets no band through.");
            }

            return band;
        }

        /// <summary>The bandwidth in the band: the preferred one, else the first one set, else the provider's, else a default.</summary>
        public Frequency ResolveBandwidth(IBand band)
        {
            if (PreferredBandwidth != null)
            {
                return PreferredBandwidth;
            }

            if (bandwidths.Count > 0)
            {
                return bandwidths[0];
            }

            var available = new HashSet<Frequency>(Rat == CellRat.Lte ? ChannelBandwidth.All.Cast<Frequency>() : NrChannelBandwidth.All);
            if (BandwidthProvider != null)
            {
                return BandwidthProvider.GetBandwidthForBand(band, available);
            }

            return Rat == CellRat.Lte ? ChannelBandwidth.MHz10 : (Frequency)NrChannelBandwidth.MHz20;
        }

        public ICellConfiguratorLte SetBandwidthPerBand(IBandwidthPerBandProvider bandwidthPerBand)
        {
            BandwidthProvider = bandwidthPerBand;
            return this;
        }

        ICellConfiguratorNr ICellConfiguratorNr.SetBandwidthPerBand(IBandwidthPerBandProvider bandwidthPerBand)
        {
            BandwidthProvider = bandwidthPerBand;
            return this;
        }

        public ICellConfiguratorLte SetBandwidth(params ChannelBandwidth[] bandwidths)
        {
            this.bandwidths.AddRange(bandwidths);
            return this;
        }

        public ICellConfiguratorNr SetBandwidth(params NrChannelBandwidth[] bandwidths)
        {
            this.bandwidths.AddRange(bandwidths);
            return this;
        }

        public ICellConfiguratorLte SetPreferredOrMaximumBandwidth(ChannelBandwidth bandwidth)
        {
            PreferredBandwidth = bandwidth;
            return this;
        }

        public ICellConfiguratorNr SetPreferredOrMaximumBandwidth(NrChannelBandwidth bandwidth)
        {
            PreferredBandwidth = bandwidth;
            return this;
        }

        public ICellConfiguratorLte FilterBands(Func<LteBand, bool> bandFilter)
        {
            lteFilter = bandFilter;
            return this;
        }

        public ICellConfiguratorNr FilterBands(Func<NrBand, bool> bandFilter)
        {
            nrFilter = bandFilter;
            return this;
        }

        IRndCellConfiguratorLte IRndCellConfiguratorLte.FilterBands(Func<LteBand, bool> bandFilter)
        {
            rndBandFilter = true;
            return this;
        }

        IRndCellConfiguratorNr IRndCellConfiguratorNr.FilterBands(Func<NrBand, bool> bandFilter)
        {
            rndBandFilter = true;
            return this;
        }

        IRndCellConfiguratorLte ICellScenarioRnd<IRndCellConfiguratorLte>.EnableAllBandwidths()
        {
            RndAllBandwidths = true;
            return this;
        }

        IRndCellConfiguratorNr ICellScenarioRnd<IRndCellConfiguratorNr>.EnableAllBandwidths()
        {
            RndAllBandwidths = true;
            return this;
        }

        IRndCellConfiguratorLte ICellScenarioRnd<IRndCellConfiguratorLte>.SetChannelTypeLowMidHigh()
        {
            RndChannelTypeLowMidHigh = true;
            return this;
        }

        IRndCellConfiguratorNr ICellScenarioRnd<IRndCellConfiguratorNr>.SetChannelTypeLowMidHigh()
        {
            RndChannelTypeLowMidHigh = true;
            return this;
        }

        public ICellScenarioConfiguratorPerCellSetup Nop() => scenario;

        public override string ToString()
        {
            var band = ResolveBand();
            string bandwidth = ResolveBandwidth(band) + (PreferredBandwidth != null || bandwidths.Count > 0 ? " (fixed)"
                : BandwidthProvider != null ? $" ({BandwidthProvider.GetType().Name})" : " (default)");
            var rnd = new List<string>();
            if (RndAllBandwidths)
            {
                rnd.Add("all bandwidths");
            }

            if (RndChannelTypeLowMidHigh)
            {
                rnd.Add("low/mid/high channels");
            }

            if (rndBandFilter)
            {
                rnd.Add("own band filter");
            }

            return $"Cell {Index}: {Rat}, band {band}{(HasBandFilter ? " (filtered)" : string.Empty)}, bandwidth {bandwidth}"
                + (rnd.Count > 0 ? "; R&D: " + string.Join(", ", rnd) : string.Empty);
        }
    }
}
