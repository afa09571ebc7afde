// Stand-in for the test platform's path search: resolves the test plan's cells to a band, bandwidth and channel, records
// the RF path settings of each cell and keeps the active path switch table.
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanFileContentBusiness;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;

namespace VelreFen.Contest.Platform
{
    public class PathSearchService : IPathSearchService, ITestplanConfiguration
    {
        private readonly TestplanEditorConfigurator testplan;

        public PathSearchService(TestplanEditorConfigurator testplan)
        {
            this.testplan = testplan;
        }

        public LogicalDeviceRunMode RunMode { get; set; } = LogicalDeviceRunMode.Real;

        /// <summary>The activated table (its cells and their RF paths), or null.</summary>
        public IPathSwitchTable ActiveTable { get; private set; }

        /// <summary>The id the active table was stored under, or null.</summary>
        public int? StoredTableId { get; private set; }

        public ITestplanSetupChannelResolver<T> GetResolver<T>(IEnumerable<T> cells) => new PathTable<T>(this, cells);

        public IPathSwitchTable<T> GetActiveTable<T>(IEnumerable<T> cells)
        {
            if (ActiveTable == null)
            {
                throw new InvalidOperationException("No path switch table is active.");
            }

            var table = new PathTable<T>(this, cells);
            table.LookupChannelsAndValidateFrequencyClashes();
            return table;
        }

        public ITestplanConfiguration GetTestplanConfiguration() => this;

        public IEnumLoopConfiguration<T> EnumLoop<T>() where T : struct => new ActiveLoopValue<T>(testplan.ActiveValue<T>());

        private sealed class ActiveLoopValue<T> : IEnumLoopConfiguration<T> where T : struct
        {
            public ActiveLoopValue(T active)
            {
                Active = active;
            }

            public T Active { get; }
        }

        /// <summary>The cells of one path search, from channel lookup to the switch table.</summary>
        private sealed class PathTable<T> : ITestplanSetupChannelResolver<T>, IPathSearchConfigurator<T>, IPathSwitchTable<T>
        {
            private readonly PathSearchService service;
            private readonly List<T> cellData;
            private readonly List<ResolvedCell<T>> cells = new List<ResolvedCell<T>>();

            public PathTable(PathSearchService service, IEnumerable<T> cellData)
            {
                this.service = service;
                this.cellData = cellData.ToList();
            }

            IReadOnlyList<ICellConfigurationChannelResolved<T>> IPathSearchConfigurator<T>.Cells => cells;

            IReadOnlyList<ICellConfigurationWithPath<T>> IPathSwitchTable<T>.Cells => cells;

            public IPathSearchConfigurator<T> LookupChannelsAndValidateFrequencyClashes()
            {
                cells.Clear();
                for (int i = 0; i < cellData.Count; i++)
                {
                    var plan = service.testplan.GetCell(i)
                        ?? throw new InvalidOperationException($"Test cell {i} is not set up in the test plan.");
                    // A cell whose carrier overlaps an earlier cell's moves to another channel of its band.
                    var cell = new[] { ChannelType.Mid, ChannelType.Low, ChannelType.High }
                        .Select(x => new ResolvedCell<T>(i, cellData[i], plan, x))
                        .FirstOrDefault(x => !cells.Any(x.Overlaps))
                        ?? throw new InvalidOperationException($"Test cell {i} clashes in frequency with another test cell.");
                    cells.Add(cell);
                }

                return this;
            }

            public IPathSearchCellConfiguratorLte ConfigureLteCell(int cellId) => cells[cellId].Path;

            public IPathSearchCellConfiguratorNr ConfigureNrCell(int cellId) => cells[cellId].Path;

            public IPathSwitchTable<T> SearchPath() => this;

            public void StoreWithId(int id)
            {
                service.StoredTableId = id;
            }

            public void ActivateTable()
            {
                service.ActiveTable = this;
            }

            public override string ToString() => string.Join(Environment.NewLine, cells);
        }
    }

    /// <summary>A test cell with its band, bandwidth, channel and RF path.</summary>
    public class ResolvedCell<T> : ICellConfigurationWithPath<T>
    {
        internal ResolvedCell(int cellId, T cellData, CellPlan plan, ChannelType channelType)
        {
            CellId = cellId;
            CellData = cellData;
            Band = plan.ResolveBand();
            Bandwidth = plan.ResolveBandwidth(Band);
            if (plan.Rat == CellRat.Lte)
            {
                var band = (LteBand)Band;
                var bandwidth = ChannelBandwidth.FromFrequency(Bandwidth);
                var earfcn = new Earfcn(band, channelType, bandwidth);
                ChannelNumber = new ChannelNumber(band, earfcn.Ndl, earfcn.Nul);
                AsLte = new LteCellConfiguration { Band = band, Bandwidth = bandwidth, ChannelType = channelType };
                DownlinkCentre = earfcn.DownlinkFrequency;
            }
            else
            {
                var band = (NrBand)Band;
                var bandwidth = NrChannelBandwidth.FromFrequency(Bandwidth);
                var scs = band.FrequencyRange == NrFrequencyRange.Fr2 ? NrSubcarrierSpacing.KHz120
                    : band.DuplexingMode == DuplexingMode.Tdd ? NrSubcarrierSpacing.KHz30 : NrSubcarrierSpacing.KHz15;
                var arfcn = NrArfcn.Create(band, bandwidth, channelType, scs);
                ChannelNumber = new ChannelNumber(band, arfcn.Ndl, arfcn.Nul);
                AsNr = new NrCellConfiguration { Band = band, Bandwidth = bandwidth, Scs = scs, SsbScs = scs, ChannelType = channelType, BandGroup = band.BandGroup };
                DownlinkCentre = arfcn.Ssb.Frequency;
            }

            Path = new CellPath(cellId);
        }

        public int CellId { get; }

        public T CellData { get; }

        public IBand Band { get; }

        public Frequency Bandwidth { get; }

        public ChannelNumber ChannelNumber { get; }

        public LteCellConfiguration AsLte { get; }

        public NrCellConfiguration AsNr { get; }

        /// <summary>Centre of the downlink carrier.</summary>
        public Frequency DownlinkCentre { get; }

        /// <summary>The RF path settings the path search was given for this cell.</summary>
        public CellPath Path { get; }

        internal bool Overlaps(ResolvedCell<T> other) =>
            Math.Abs(DownlinkCentre.Hertz - other.DownlinkCentre.Hertz) < (Bandwidth.Hertz + other.Bandwidth.Hertz) / 2;

        public override string ToString() => $"Cell {CellId}: band {Band}, {Bandwidth}, channel {ChannelNumber.Ndl}/{ChannelNumber.Nul}; {Path}";
    }

    /// <summary>The RF path settings of one cell: antennas, levels, noise and connector hints.</summary>
    public class CellPath : IPathSearchCellConfiguratorLte, IPathSearchCellConfiguratorNr
    {
        private readonly List<CellPlacementHint> placementHints = new List<CellPlacementHint>();

        internal CellPath(int cellId)
        {
            CellId = cellId;
        }

        public int CellId { get; }

        public AntennaSystem? DownlinkAntenna { get; private set; }

        public AntennaSystem? UplinkAntenna { get; private set; }

        public bool WithLrg { get; private set; }

        public PowerLog DownlinkPower { get; private set; }

        public PowerLog UplinkPower { get; private set; }

        public PowerLog NoisePower { get; private set; }

        public IReadOnlyList<CellPlacementHint> PlacementHints => placementHints;

        public CellPath Downlink(AntennaSystem antennaSystem) => Set(() => DownlinkAntenna = antennaSystem);

        public CellPath Downlink(AntennaSystemSpecialBehaviours specialBehaviour) => Set(() => WithLrg = specialBehaviour == AntennaSystemSpecialBehaviours.WithLrg);

        public CellPath Downlink(PowerLog power) => Set(() => DownlinkPower = power);

        public CellPath Uplink(AntennaSystem antennaSystem) => Set(() => UplinkAntenna = antennaSystem);

        public CellPath Uplink(PowerLog power) => Set(() => UplinkPower = power);

        public CellPath Noise(PowerLog power) => Set(() => NoisePower = power);

        public CellPath AddPlacementHint(CellPlacementHint hint) => Set(() => placementHints.Add(hint));

        IPathSearchCellConfiguratorLte IPathSearchCellConfigurator<IPathSearchCellConfiguratorLte>.Downlink(AntennaSystem antennaSystem) => Downlink(antennaSystem);

        IPathSearchCellConfiguratorLte IPathSearchCellConfigurator<IPathSearchCellConfiguratorLte>.Downlink(AntennaSystemSpecialBehaviours specialBehaviour) => Downlink(specialBehaviour);

        IPathSearchCellConfiguratorLte IPathSearchCellConfigurator<IPathSearchCellConfiguratorLte>.Downlink(PowerLog power) => Downlink(power);

        IPathSearchCellConfiguratorLte IPathSearchCellConfigurator<IPathSearchCellConfiguratorLte>.Uplink(AntennaSystem antennaSystem) => Uplink(antennaSystem);

        IPathSearchCellConfiguratorLte IPathSearchCellConfigurator<IPathSearchCellConfiguratorLte>.Uplink(PowerLog power) => Uplink(power);

        IPathSearchCellConfiguratorLte IPathSearchCellConfigurator<IPathSearchCellConfiguratorLte>.Noise(PowerLog power) => Noise(power);

        IPathSearchCellConfiguratorLte IPathSearchCellConfigurator<IPathSearchCellConfiguratorLte>.AddPlacementHint(CellPlacementHint hint) => AddPlacementHint(hint);

        IPathSearchCellConfiguratorNr IPathSearchCellConfigurator<IPathSearchCellConfiguratorNr>.Downlink(AntennaSystem antennaSystem) => Downlink(antennaSystem);

        IPathSearchCellConfiguratorNr IPathSearchCellConfigurator<IPathSearchCellConfiguratorNr>.Downlink(AntennaSystemSpecialBehaviours specialBehaviour) => Downlink(specialBehaviour);

        IPathSearchCellConfiguratorNr IPathSearchCellConfigurator<IPathSearchCellConfiguratorNr>.Downlink(PowerLog power) => Downlink(power);

        IPathSearchCellConfiguratorNr IPathSearchCellConfigurator<IPathSearchCellConfiguratorNr>.Uplink(AntennaSystem antennaSystem) => Uplink(antennaSystem);

        IPathSearchCellConfiguratorNr IPathSearchCellConfigurator<IPathSearchCellConfiguratorNr>.Uplink(PowerLog power) => Uplink(power);

        IPathSearchCellConfiguratorNr IPathSearchCellConfigurator<IPathSearchCellConfiguratorNr>.Noise(PowerLog power) => Noise(power);

        IPathSearchCellConfiguratorNr IPathSearchCellConfigurator<IPathSearchCellConfiguratorNr>.AddPlacementHint(CellPlacementHint hint) => AddPlacementHint(hint);

        public override string ToString() =>
            $"DL {DownlinkAntenna}{(WithLrg ? " with LRG" : string.Empty)} {DownlinkPower}, UL {UplinkAntenna} {UplinkPower}"
            + (NoisePower != null ? $", noise {NoisePower}" : string.Empty)
            + (placementHints.Count > 0 ? ", connectors " + string.Join(" ", placementHints) : string.Empty);

        private CellPath Set(Action set)
        {
            set();
            return this;
        }
    }
}
