// Stand-in for the test platform's test plan editor: cell scenario, per-cell, R&D and enumeration-loop configurators.
using System;
using System.Collections.Generic;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor
{
    public interface ICellScenarioConfiguratorPerCellSetup
    {
        ICellConfiguratorLte SetupLteCell(int cellIndex = 0);

        ICellConfiguratorNr SetupNrCell(int cellIndex = 0);
    }

    public interface ICellScenarioCarrierAggregationEndc
    {
        ICellScenarioConfiguratorCarrierAggregationFilterEndc SetupEnDc(uint numberOfLteCells = 1, uint numberOfNrCells = 1);
    }

    public interface ICellScenarioConfiguratorCarrierAggregationFilterEndc : ICellScenarioConfiguratorPerCellSetup
    {
    }

    public interface ICellScenarioConfigurator : ICellScenarioConfiguratorPerCellSetup, ICellScenarioCarrierAggregationEndc
    {
    }

    /// <summary>Gives the channel bandwidth a cell uses in a band.</summary>
    public interface IBandwidthPerBandProvider
    {
        Frequency GetBandwidthForBand(IBand band, ISet<Frequency> availableBandwidth);
    }

    public interface ICellConfiguratorLte
    {
        IRndCellConfiguratorLte Rnd { get; }

        ICellConfiguratorLte SetBandwidthPerBand(IBandwidthPerBandProvider bandwidthPerBand);

        ICellConfiguratorLte SetBandwidth(params ChannelBandwidth[] bandwidths);

        ICellConfiguratorLte SetPreferredOrMaximumBandwidth(ChannelBandwidth bandwidth);

        ICellConfiguratorLte FilterBands(Func<LteBand, bool> bandFilter);
    }

    public interface ICellConfiguratorNr
    {
        IRndCellConfiguratorNr Rnd { get; }

        ICellConfiguratorNr SetBandwidthPerBand(IBandwidthPerBandProvider bandwidthPerBand);

        ICellConfiguratorNr SetBandwidth(params NrChannelBandwidth[] bandwidths);

        ICellConfiguratorNr SetPreferredOrMaximumBandwidth(NrChannelBandwidth bandwidth);

        ICellConfiguratorNr FilterBands(Func<NrBand, bool> bandFilter);
    }

    /// <summary>What the R&amp;D selection of a cell may widen.</summary>
    public interface ICellScenarioRnd<T>
    {
        T EnableAllBandwidths();

        T SetChannelTypeLowMidHigh();

        /// <summary>Ends the cell's R&amp;D chain and returns to the cell scenario.</summary>
        ICellScenarioConfiguratorPerCellSetup Nop();
    }

    public interface IRndCellConfiguratorLte : ICellScenarioRnd<IRndCellConfiguratorLte>
    {
        IRndCellConfiguratorLte FilterBands(Func<LteBand, bool> bandFilter);
    }

    public interface IRndCellConfiguratorNr : ICellScenarioRnd<IRndCellConfiguratorNr>
    {
        IRndCellConfiguratorNr FilterBands(Func<NrBand, bool> bandFilter);
    }

    public interface IEnumLoopConfigurator<T> where T : struct
    {
        /// <summary>The values the test plan loops over.</summary>
        IEnumLoopFilter<T> Filter(Func<T, bool> predicate);
    }

    public interface IEnumLoopFilter<T> where T : struct
    {
        IEnumLoopRnd<T> Rnd { get; }
    }

    /// <summary>The values an R&amp;D test plan may loop over.</summary>
    public interface IEnumLoopRnd<T> where T : struct
    {
        void All();

        void Filter(Func<T, bool> predicate);
    }
}
