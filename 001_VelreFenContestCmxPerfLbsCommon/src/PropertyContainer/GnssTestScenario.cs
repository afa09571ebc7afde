/*
 * Defines a fixed set of GNSS test scenarios as static instances, each built once from a scenario
 * number, a subclause and a subtest. The constructor derives the description, nominal start time
 * and reference position from those numbers and calls CreateSatellites, which asks
 * SimulatedConstellations which constellations the subtest uses and marks eight satellites in each
 * of them as simulated. The scenario and subtest numbers stay in the instance so that
 * CreateWriteableCopy can build a fresh satellite collection for each copy. The static lookup
 * tables are declared before the static scenario properties because the constructor reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.CmxPerf.Lbs.PropertyContainer
{
    /// <summary>
    /// A GNSS test scenario: the satellites, the nominal start time and the default reference
    /// position. The predefined scenarios are named after the performance test scenario, the
    /// subclause and the subtest they serve; a test case takes a writable copy and adapts it.
    /// </summary>
    /// <remarks>
    /// Every scenario holds the satellites of all four constellations. The subtest selects the
    /// constellations that are simulated by default, eight satellites each; the scenario number
    /// selects the start time, the reference position and which satellites those are.
    /// </remarks>
    public class GnssTestScenario : IGnssTestScenario, IReadOnly, IReadOnly<IGnssTestScenario>
    {
        /// <summary>
        /// Every scenario's start time falls in this one GPS week; only the time of week changes
        /// with the scenario number.
        /// </summary>
        private const int GpsWeek = 2300;
        /// <summary>
        /// The number of satellites marked as simulated in each simulated constellation, and the
        /// divisor CreateSatellites uses to spread their ids over the constellation.
        /// </summary>
        private const int SimulatedSatellitesPerConstellation = 8;

        /// <summary>
        /// Satellite ids run from 1 up to this count per constellation, and CreateSatellites sets
        /// the power of every one of them, simulated or not.
        /// </summary>
        private static readonly Dictionary<GnssStandard, int> NumberOfSatellites = new Dictionary<GnssStandard, int>
        {
            { GnssStandard.Gps, 32 },
            { GnssStandard.Galileo, 36 },
            { GnssStandard.Glonass, 24 },
            { GnssStandard.Beidou, 37 },
        };

        /// <summary>
        /// Power in dBm given to every satellite of the constellation, whether or not it is
        /// simulated.
        /// </summary>
        private static readonly Dictionary<GnssStandard, double> DefaultPowerDbm = new Dictionary<GnssStandard, double>
        {
            { GnssStandard.Gps, -130 },
            { GnssStandard.Galileo, -127 },
            { GnssStandard.Glonass, -131 },
            { GnssStandard.Beidou, -133 },
        };

        /// <summary>
        /// The order in which CreateSatellites fills the collection, and the set
        /// SimulatedConstellations returns for subtest 0 or any subtest it does not list.
        /// </summary>
        private static readonly GnssStandard[] AllConstellations = { GnssStandard.Gps, GnssStandard.Galileo, GnssStandard.Glonass, GnssStandard.Beidou };

        /// <summary>
        /// Kept only so that CreateWriteableCopy can rebuild the satellites; MemberwiseClone copies
        /// both, so a copy of a copy still yields the scenario's default satellites.
        /// </summary>
        private readonly int scenario;
        private readonly int subtest;

        private GnssTestScenario(string name, int scenario, int subclause, int subtest)
        {
            this.scenario = scenario;
            this.subtest = subtest;
            Name = name;
            // Subclause 0 marks a scenario without subclause and subtest, which gets the short
            // form; the multipath scenarios have subclause 8 and so get the long form with
            // scenario 0. The constellations in parentheses come from the same
            // SimulatedConstellations call that CreateSatellites uses, so the text matches the
            // simulated set.
            Description = subclause == 0
                ? $"Performance test scenario {scenario} ({string.Join(", ", SimulatedConstellations(subtest))})"
                : $"Performance test scenario {scenario}, subclause {subclause}, subtest {subtest} ({string.Join(", ", SimulatedConstellations(subtest))})";
            // Scenario n starts on day n of the week at 10:00 GPS time.
            NominalStartTime = GnssTime.FromGpsWeekAndTimeOfWeek(GpsWeek, (scenario * GnssTime.DaySeconds) + (10 * 3600));
            // Each value moves linearly with the scenario number: scenario 1 gives 36.0, 31.5 and
            // 200 m, scenario 2 gives 24.0, 51.5 and 300 m, scenario 5 gives -12.0, 111.5 and 600
            // m, and the multipath scenarios with 0 give 48.0, 11.5 and 100 m.
            DefaultReferencePosition = new LocationSpherical(new DoubleContest(48.0 - (12.0 * scenario)), new DoubleContest(11.5 + (20.0 * scenario)), Length.FromMeters(100.0 * (scenario + 1)));
            ViableRunningTimeToMaintainHdop = TimeSpan.FromHours(1);
            SatellitesCollection = CreateSatellites(scenario, subtest);
        }

        /// <summary>
        /// Static property initializers run in textual order after the static fields above, so
        /// these constructor calls can read the lookup tables; placed above those fields they would
        /// find them null. Subtest 0 here makes this scenario simulate all four constellations.
        /// </summary>
        public static GnssTestScenario EutraPerformanceTestScenario2 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario2), 2, 0, 0);

        /// <summary>
        /// The scenario 1, 2 and 5 instances differ in start time, reference position and which
        /// satellite ids are simulated; within one scenario the subtest only chooses the
        /// constellations.
        /// </summary>
        public static GnssTestScenario EutraPerformanceTestScenario1ForSubclause7Subtest1 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario1ForSubclause7Subtest1), 1, 7, 1);
        public static GnssTestScenario EutraPerformanceTestScenario1ForSubclause7Subtest4 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario1ForSubclause7Subtest4), 1, 7, 4);
        public static GnssTestScenario EutraPerformanceTestScenario1ForSubclause7Subtest5 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario1ForSubclause7Subtest5), 1, 7, 5);
        public static GnssTestScenario EutraPerformanceTestScenario1ForSubclause7Subtest8 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario1ForSubclause7Subtest8), 1, 7, 8);
        public static GnssTestScenario EutraPerformanceTestScenario1ForSubclause7Subtest10 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario1ForSubclause7Subtest10), 1, 7, 10);
        public static GnssTestScenario EutraPerformanceTestScenario1ForSubclause7Subtest11 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario1ForSubclause7Subtest11), 1, 7, 11);
        public static GnssTestScenario EutraPerformanceTestScenario1ForSubclause7Subtest12 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario1ForSubclause7Subtest12), 1, 7, 12);
        public static GnssTestScenario EutraPerformanceTestScenario1ForSubclause7Subtest13 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario1ForSubclause7Subtest13), 1, 7, 13);

        public static GnssTestScenario EutraPerformanceTestScenario2ForSubclause7Subtest1 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario2ForSubclause7Subtest1), 2, 7, 1);
        public static GnssTestScenario EutraPerformanceTestScenario2ForSubclause7Subtest4 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario2ForSubclause7Subtest4), 2, 7, 4);
        public static GnssTestScenario EutraPerformanceTestScenario2ForSubclause7Subtest5 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario2ForSubclause7Subtest5), 2, 7, 5);
        public static GnssTestScenario EutraPerformanceTestScenario2ForSubclause7Subtest8 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario2ForSubclause7Subtest8), 2, 7, 8);
        public static GnssTestScenario EutraPerformanceTestScenario2ForSubclause7Subtest10 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario2ForSubclause7Subtest10), 2, 7, 10);
        public static GnssTestScenario EutraPerformanceTestScenario2ForSubclause7Subtest11 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario2ForSubclause7Subtest11), 2, 7, 11);
        public static GnssTestScenario EutraPerformanceTestScenario2ForSubclause7Subtest12 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario2ForSubclause7Subtest12), 2, 7, 12);
        public static GnssTestScenario EutraPerformanceTestScenario2ForSubclause7Subtest13 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario2ForSubclause7Subtest13), 2, 7, 13);

        public static GnssTestScenario EutraPerformanceTestScenario5ForSubclause7Subtest1 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario5ForSubclause7Subtest1), 5, 7, 1);
        public static GnssTestScenario EutraPerformanceTestScenario5ForSubclause7Subtest4 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario5ForSubclause7Subtest4), 5, 7, 4);
        public static GnssTestScenario EutraPerformanceTestScenario5ForSubclause7Subtest5 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario5ForSubclause7Subtest5), 5, 7, 5);
        public static GnssTestScenario EutraPerformanceTestScenario5ForSubclause7Subtest8 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario5ForSubclause7Subtest8), 5, 7, 8);
        public static GnssTestScenario EutraPerformanceTestScenario5ForSubclause7Subtest10 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario5ForSubclause7Subtest10), 5, 7, 10);
        public static GnssTestScenario EutraPerformanceTestScenario5ForSubclause7Subtest11 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario5ForSubclause7Subtest11), 5, 7, 11);
        public static GnssTestScenario EutraPerformanceTestScenario5ForSubclause7Subtest12 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario5ForSubclause7Subtest12), 5, 7, 12);
        public static GnssTestScenario EutraPerformanceTestScenario5ForSubclause7Subtest13 { get; } = new GnssTestScenario(nameof(EutraPerformanceTestScenario5ForSubclause7Subtest13), 5, 7, 13);

        // The multipath scenarios carry no performance test scenario number.
        public static GnssTestScenario MultiPathForSubclause08Subtest07 { get; } = new GnssTestScenario(nameof(MultiPathForSubclause08Subtest07), 0, 8, 7);
        /// <summary>
        /// Subtest 15 simulates the same constellations as subtest 7; with scenario 0 both use the
        /// unshifted satellite ids.
        /// </summary>
        public static GnssTestScenario MultiPathForSubclause08Subtest15 { get; } = new GnssTestScenario(nameof(MultiPathForSubclause08Subtest15), 0, 8, 15);

        public string Name { get; set; }

        public string Description { get; set; }

        public GnssTime NominalStartTime { get; set; }

        public LocationSpherical DefaultReferencePosition { get; set; }

        public TimeSpan ViableRunningTimeToMaintainHdop { get; set; }

        /// <summary>
        /// Holds satellites of all four constellations; the IsSimulated flag, not membership, tells
        /// which ones are simulated.
        /// </summary>
        public SatelliteCollection SatellitesCollection { get; set; }

        /// <summary>
        /// Creates a writable copy of the scenario; its satellites are created anew as the
        /// scenario defines them.
        /// </summary>
        public GnssTestScenario CreateWriteableCopy()
        {
            // MemberwiseClone copies every field, so the name, description, start time, position
            // and the two readonly numbers carry over; a field holding a reference-type object
            // points to the same object as in the original.
            var copy = (GnssTestScenario)MemberwiseClone();
            // The copy starts from the scenario's default satellites, so changes made to the
            // original's satellites are not carried over, and changes to the copy's satellites do
            // not reach the original.
            copy.SatellitesCollection = CreateSatellites(scenario, subtest);
            return copy;
        }

        /// <summary>
        /// Creates a writable copy of the scenario as the given type.
        /// </summary>
        public T CreateWriteableCopy<T>()
        {
            // Going through object lets any T compile; a T that GnssTestScenario cannot be cast to
            // throws InvalidCastException at run time.
            return (T)(object)CreateWriteableCopy();
        }

        /// <summary>
        /// Both interface versions return the same fresh copy as the public method.
        /// </summary>
        object IReadOnly.CreateWriteableCopy()
        {
            return CreateWriteableCopy();
        }

        IGnssTestScenario IReadOnly<IGnssTestScenario>.CreateWriteableCopy()
        {
            return CreateWriteableCopy();
        }

        /// <summary>
        /// The constellations a subtest simulates: subtests 1 and 4 GPS only, 5 with GLONASS, 8 with
        /// Galileo, 10 with BeiDou, 11 with GLONASS and BeiDou, 12 with Galileo and GLONASS, 13 and
        /// the multipath subtests with Galileo and BeiDou; a scenario without a subtest simulates all.
        /// </summary>
        private static IEnumerable<GnssStandard> SimulatedConstellations(int subtest)
        {
            // Subtest 0, used by EutraPerformanceTestScenario2, and any number not listed fall
            // through to default and get all four constellations.
            switch (subtest)
            {
                case 1:
                case 4:
                    return new[] { GnssStandard.Gps };
                case 5:
                    return new[] { GnssStandard.Gps, GnssStandard.Glonass };
                case 8:
                    return new[] { GnssStandard.Gps, GnssStandard.Galileo };
                case 10:
                    return new[] { GnssStandard.Gps, GnssStandard.Beidou };
                case 11:
                    return new[] { GnssStandard.Gps, GnssStandard.Glonass, GnssStandard.Beidou };
                case 12:
                    return new[] { GnssStandard.Gps, GnssStandard.Galileo, GnssStandard.Glonass };
                case 7:
                case 13:
                case 15:
                    return new[] { GnssStandard.Gps, GnssStandard.Galileo, GnssStandard.Beidou };
                default:
                    return AllConstellations;
            }
        }

        private static SatelliteCollection CreateSatellites(int scenario, int subtest)
        {
            var simulated = SimulatedConstellations(subtest).ToList();
            var satellites = new SatelliteCollection();
            foreach (var standard in AllConstellations)
            {
                // For GPS in scenario 1, k·32/8 is 0, 4, …, 28; adding 5, taking the remainder by
                // 32 and adding 1 gives ids 6, 10, 14, 18, 22, 26, 30 and 2. Integer division
                // keeps the offsets at least 3 apart and below count (BeiDou: 0, 4, 9, 13, 18, 23,
                // 27, 32), so the eight ids are always distinct and lie in 1..count.
                int count = NumberOfSatellites[standard];
                // Eight satellites spread over the constellation, shifted by the scenario number.
                var visible = Enumerable.Range(0, SimulatedSatellitesPerConstellation)
                    .Select(k => (((scenario * 5) + (k * count / SimulatedSatellitesPerConstellation)) % count) + 1)
                    .ToList();
                // Power is set for all 129 ids (32 + 36 + 24 + 37) in every scenario; only the
                // simulated flag differs between subtests and scenarios.
                for (int id = 1; id <= count; id++)
                {
                    var svid = new SpaceVehicleId(standard, id);
                    satellites.SetSatellitePower(svid, new PowerLog(DefaultPowerDbm[standard]));
                    // A satellite is simulated only when its constellation is in the subtest's set
                    // and its id is one of the eight chosen above; for subtest 1 that leaves eight
                    // GPS satellites and no others.
                    satellites[svid].IsSimulated = simulated.Contains(standard) && visible.Contains(id);
                }
            }

            return satellites;
        }
    }
}
