// Stand-in for the test platform's test plan editor: records the cell scenario, per-cell band and bandwidth choices and the
// enumeration loops a test case sets up, and answers the path search and the test plan configuration from that record.
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation;
using VelreFen.Contest.CmxPerf.Interfaces.TestcaseInformation.TestplanEditor;

namespace VelreFen.Contest.Platform
{
    public class TestplanEditorConfigurator : ITestplanEditorConfigurator, ICellScenarioConfigurator, ICellScenarioConfiguratorCarrierAggregationFilterEndc
    {
        private readonly SortedDictionary<int, CellPlan> cells = new SortedDictionary<int, CellPlan>();
        private readonly Dictionary<Type, IEnumLoopPlan> loops = new Dictionary<Type, IEnumLoopPlan>();

        /// <summary>Number of cells of the scenario; 0 until SetupCellScenario.</summary>
        public uint NumberOfCells { get; private set; }

        public uint EnDcLteCells { get; private set; }

        public uint EnDcNrCells { get; private set; }

        public bool AggregationLevelFilterSCellsInSameDuplexMode { get; private set; }

        public IReadOnlyCollection<CellPlan> Cells => cells.Values;

        public ICellScenarioConfigurator SetupCellScenario(uint numberOfCells = 1)
        {
            NumberOfCells = numberOfCells;
            EnDcLteCells = 0;
            EnDcNrCells = 0;
            cells.Clear();
            return this;
        }

        public ICellScenarioConfiguratorCarrierAggregationFilterEndc SetupEnDc(uint numberOfLteCells = 1, uint numberOfNrCells = 1)
        {
            EnDcLteCells = numberOfLteCells;
            EnDcNrCells = numberOfNrCells;
            return this;
        }

        public ICellConfiguratorLte SetupLteCell(int cellIndex = 0) => GetOrAdd(cellIndex, CellRat.Lte);

        public ICellConfiguratorNr SetupNrCell(int cellIndex = 0) => GetOrAdd(cellIndex, CellRat.Nr);

        public IEnumLoopConfigurator<T> EnumLoop<T>() where T : struct
        {
            var loop = new EnumLoopPlan<T>();
            loops[typeof(T)] = loop;
            return loop;
        }

        public void AddAggregationLevelFilterSCellsInSameDuplexMode()
        {
            AggregationLevelFilterSCellsInSameDuplexMode = true;
        }

        /// <summary>The planned cell with the given index, or null.</summary>
        public CellPlan GetCell(int cellIndex) => cells.TryGetValue(cellIndex, out var cell) ? cell : null;

        /// <summary>The values the loop over T offers: those its filter lets through, all values without a loop.</summary>
        public IReadOnlyList<T> LoopValues<T>() where T : struct
        {
            var all = Enum.GetValues(typeof(T)).Cast<T>();
            return loops.TryGetValue(typeof(T), out var loop) ? all.Where(((EnumLoopPlan<T>)loop).Passes).ToList() : all.ToList();
        }

        /// <summary>The value of the loop over T a test plan run uses: the first one the loop's filter lets through.</summary>
        public T ActiveValue<T>() where T : struct
        {
            var values = LoopValues<T>();
            if (values.Count == 0)
            {
                throw new InvalidOperationException($"The test plan's loop over {typeof(T).Name} lets no value through.");
            }

            return values[0];
        }

        /// <summary>What the test case set up, one line per item.</summary>
        public IReadOnlyList<string> Describe()
        {
            var lines = new List<string>();
            string endc = EnDcLteCells + EnDcNrCells > 0 ? $", EN-DC with {EnDcLteCells} LTE and {EnDcNrCells} NR cell(s)" : string.Empty;
            lines.Add($"Cell scenario: {NumberOfCells} cell(s){endc}");
            lines.AddRange(cells.Values.Select(x => x.ToString()));
            if (AggregationLevelFilterSCellsInSameDuplexMode)
            {
                lines.Add("Aggregation level filter: SCells in the same duplex mode");
            }

            lines.AddRange(loops.Values.Select(x => x.Describe(this)));
            return lines;
        }

        private CellPlan GetOrAdd(int cellIndex, CellRat rat)
        {
            if (!cells.TryGetValue(cellIndex, out var cell) || cell.Rat != rat)
            {
                cell = new CellPlan(cellIndex, rat, this);
                cells[cellIndex] = cell;
            }

            return cell;
        }

        private interface IEnumLoopPlan
        {
            string Describe(TestplanEditorConfigurator editor);
        }

        private sealed class EnumLoopPlan<T> : IEnumLoopPlan, IEnumLoopConfigurator<T>, IEnumLoopFilter<T>, IEnumLoopRnd<T> where T : struct
        {
            private Func<T, bool> filter;
            private Func<T, bool> rndFilter;
            private bool rndAll;

            public IEnumLoopRnd<T> Rnd => this;

            public IEnumLoopFilter<T> Filter(Func<T, bool> predicate)
            {
                filter = predicate;
                return this;
            }

            public void All()
            {
                rndAll = true;
            }

            void IEnumLoopRnd<T>.Filter(Func<T, bool> predicate)
            {
                rndFilter = predicate;
            }

            public bool Passes(T value) => filter == null || filter(value);

            public string Describe(TestplanEditorConfigurator editor)
            {
                var values = editor.LoopValues<T>();
                string rnd = rndAll ? "; R&D: all values"
                    : rndFilter != null ? "; R&D: " + string.Join(", ", Enum.GetValues(typeof(T)).Cast<T>().Where(rndFilter)) : string.Empty;
                return $"Loop {typeof(T).Name}: {string.Join(", ", values)}{rnd}";
            }
        }
    }
}
