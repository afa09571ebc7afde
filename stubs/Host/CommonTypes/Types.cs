// Stand-in for the test platform's common value types: environmental conditions, bands, IP versions, sets, helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VelreFen.Contest.CommonTypes
{
    /// <summary>Environmental (temperature/voltage) condition a test plan loops over.</summary>
    public enum EnvironmentalCondition
    {
        Nn,
        Ll,
        Ln,
        Lh
    }

    public enum DuplexingMode
    {
        Fdd,
        Tdd,
        Sdl,
        Sul
    }

    public enum IpVersion
    {
        Four,
        Six
    }

    /// <summary>An operating band of a radio technology.</summary>
    public interface IBand
    {
        int BandNumber { get; }

        DuplexingMode DuplexingMode { get; }
    }

    /// <summary>A read-only platform object of which a writeable copy can be taken.</summary>
    public interface IReadOnly
    {
        object CreateWriteableCopy();
    }

    /// <summary>A read-only platform object whose writeable copy is a T.</summary>
    public interface IReadOnly<out T> : IReadOnly
    {
        new T CreateWriteableCopy();
    }

    /// <summary>A set of distinct values, as the DUT settings hold capabilities.</summary>
    public class CountableSet<T> : IEnumerable<T>
    {
        private readonly HashSet<T> items;

        public CountableSet(IEnumerable<T> items)
        {
            this.items = new HashSet<T>(items);
        }

        public int Count => items.Count;

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => string.Join(", ", items);
    }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> values) => values == null || !values.Any();
    }

    /// <summary>Comparisons the test plan filters write on the values they filter.</summary>
    public static class EnumExtensions
    {
        public static bool Is<T>(this T value, T other) => EqualityComparer<T>.Default.Equals(value, other);

        public static bool IsNot<T>(this T value, T other) => !EqualityComparer<T>.Default.Equals(value, other);

        public static bool IsOneOf<T>(this T value, params T[] values) => values.Contains(value);
    }
}
