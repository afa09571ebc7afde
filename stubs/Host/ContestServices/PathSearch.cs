// Stand-in for the test platform's path search: it resolves the test plan's cells to bands and channels and
// switches the instrument's RF paths for them.
using System;
using System.Collections.Generic;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanFileContentBusiness;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.CmxPerf.Interfaces.ContestServices
{
    public enum LogicalDeviceRunMode
    {
        Real,
        Virtual
    }

    public interface IPathSearchService
    {
        LogicalDeviceRunMode RunMode { get; }

        ITestplanSetupChannelResolver<T> GetResolver<T>(IEnumerable<T> cells);

        IPathSwitchTable<T> GetActiveTable<T>(IEnumerable<T> cells);

        ITestplanConfiguration GetTestplanConfiguration();

        /// <summary>Applies the calibrated path losses to the active table's levels.</summary>
        void CompensatePathLossByCalibration();
    }

    public interface ITestplanSetupChannelResolver<T>
    {
        IPathSearchConfigurator<T> LookupChannelsAndValidateFrequencyClashes();
    }

    public interface IPathSearchConfigurator<T>
    {
        IReadOnlyList<ICellConfigurationChannelResolved<T>> Cells { get; }

        IPathSearchCellConfiguratorLte ConfigureLteCell(int cellId);

        IPathSearchCellConfiguratorNr ConfigureNrCell(int cellId);

        IPathSwitchTable<T> SearchPath();
    }

    /// <summary>A test cell with its band and channel resolved.</summary>
    public interface ICellConfigurationChannelResolved<T>
    {
        int CellId { get; }

        T CellData { get; }

        IBand Band { get; }

        ChannelNumber ChannelNumber { get; }
    }

    /// <summary>A test cell as the test plan configures it.</summary>
    public interface ITestplanCellConfiguration<T>
    {
        NrCellConfiguration AsNr { get; }
    }

    /// <summary>The NR part of a test cell's test plan configuration.</summary>
    public interface INrCellConfigurationTestplan
    {
        NrBand Band { get; }
    }

    /// <summary>A test cell with its channel and its RF path.</summary>
    public interface ICellConfigurationWithPath<T> : ICellConfigurationChannelResolved<T>, ITestplanCellConfiguration<T>
    {
        Frequency Bandwidth { get; }

        LteCellConfiguration AsLte { get; }
    }

    public class LteCellConfiguration
    {
        public LteBand Band { get; set; }

        public ChannelBandwidth Bandwidth { get; set; }

        public ChannelType ChannelType { get; set; }
    }

    public class NrCellConfiguration : INrCellConfigurationTestplan
    {
        public NrBand Band { get; set; }

        public NrChannelBandwidth Bandwidth { get; set; }

        public NrSubcarrierSpacing Scs { get; set; }

        public NrSubcarrierSpacing SsbScs { get; set; }

        public ChannelType ChannelType { get; set; }

        public NrBandGroup BandGroup { get; set; }
    }

    public interface IPathSearchCellConfigurator<T> where T : IPathSearchCellConfigurator<T>
    {
        T Downlink(AntennaSystem antennaSystem);

        T Downlink(AntennaSystemSpecialBehaviours specialBehaviour);

        T Downlink(PowerLog power);

        T Uplink(AntennaSystem antennaSystem);

        T Uplink(PowerLog power);

        T Noise(PowerLog power);

        T AddPlacementHint(CellPlacementHint hint);
    }

    public interface IPathSearchCellConfiguratorLte : IPathSearchCellConfigurator<IPathSearchCellConfiguratorLte>
    {
    }

    public interface IPathSearchCellConfiguratorNr : IPathSearchCellConfigurator<IPathSearchCellConfiguratorNr>
    {
    }

    public enum AntennaSystemSpecialBehaviours
    {
        WithLrg
    }

    /// <summary>A preferred instrument connector for a cell.</summary>
    public class CellPlacementHint
    {
        public CellPlacementHint(int connector, int port)
        {
            Connector = connector;
            Port = port;
        }

        public int Connector { get; }

        public int Port { get; }

        public override string ToString() => $"{Connector}.{Port}";
    }

    public interface IPathSwitchTable
    {
        void ActivateTable();
    }

    public interface IPathSwitchTable<T> : IPathSwitchTable
    {
        IReadOnlyList<ICellConfigurationWithPath<T>> Cells { get; }

        void StoreWithId(int id);
    }
}
