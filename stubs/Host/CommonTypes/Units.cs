// Stand-in for the test platform's physical-unit types (power, ratio, length, frequency, time, plain numbers).
using System;
using System.Globalization;

namespace VelreFen.Contest.CommonTypes
{
    /// <summary>A power level in dBm.</summary>
    public class PowerLog : IEquatable<PowerLog>
    {
        public PowerLog(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public static PowerLog FromDbm(double value) => new PowerLog(value);

        public static PowerLog FromDb(double value) => new PowerLog(value);

        public static implicit operator PowerLog(double value) => new PowerLog(value);

        public static PowerLog operator -(PowerLog power) => new PowerLog(-power.Value);

        public static PowerLog operator *(PowerLog power, double factor) => new PowerLog(power.Value * factor);

        public static PowerLog operator +(PowerLog power, RatioLog ratio) => new PowerLog(power.Value + ratio.Value);

        public static PowerLog operator -(PowerLog power, RatioLog ratio) => new PowerLog(power.Value - ratio.Value);

        public static bool operator ==(PowerLog a, PowerLog b) => Equals(a, b);

        public static bool operator !=(PowerLog a, PowerLog b) => !Equals(a, b);

        public bool Equals(PowerLog other) => !(other is null) && Value.Equals(other.Value);

        public override bool Equals(object obj) => Equals(obj as PowerLog);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture) + " dBm";
    }

    /// <summary>A power ratio in dB.</summary>
    public class RatioLog
    {
        public RatioLog(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture) + " dB";
    }

    /// <summary>A power level with a unit; it converts to the dBm level the satellite settings take.</summary>
    public class Power
    {
        private Power(double dBm)
        {
            DBm = dBm;
        }

        public double DBm { get; }

        public static Power FromdBm(double value) => new Power(value);

        public static implicit operator PowerLog(Power power) => new PowerLog(power.DBm);

        public override string ToString() => DBm.ToString(CultureInfo.InvariantCulture) + " dBm";
    }

    /// <summary>A length in meters.</summary>
    public class Length : IEquatable<Length>, IComparable<Length>
    {
        public Length(double value)
        {
            Meters = value;
        }

        public double Meters { get; }

        public static Length Zero { get; } = new Length(0);

        public static Length FromMeters(double meters) => new Length(meters);

        public static Length FromMilliMeters(double milliMeters) => new Length(milliMeters / 1000.0);

        public static implicit operator Length(double meters) => new Length(meters);

        public static Length operator -(Length length) => new Length(-length.Meters);

        public static Length operator +(Length a, Length b) => new Length(a.Meters + b.Meters);

        public static bool operator ==(Length a, Length b) => Equals(a, b);

        public static bool operator !=(Length a, Length b) => !Equals(a, b);

        public int CompareTo(Length other) => Meters.CompareTo(other.Meters);

        public bool Equals(Length other) => !(other is null) && Meters.Equals(other.Meters);

        public override bool Equals(object obj) => Equals(obj as Length);

        public override int GetHashCode() => Meters.GetHashCode();

        public override string ToString() => Meters.ToString(CultureInfo.InvariantCulture) + " m";
    }

    /// <summary>A plain number as the platform passes it around (angles in degrees, for example).</summary>
    public class DoubleContest
    {
        public DoubleContest(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public static implicit operator DoubleContest(double value) => new DoubleContest(value);

        public static implicit operator double(DoubleContest value) => value.Value;

        public static DoubleContest operator -(DoubleContest value) => new DoubleContest(-value.Value);

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>A frequency in hertz.</summary>
    public class Frequency : IEquatable<Frequency>
    {
        protected Frequency(double hertz)
        {
            Hertz = hertz;
        }

        public double Hertz { get; }

        public double MegaHertz => Hertz / 1e6;

        public static Frequency FromHertz(double hertz) => new Frequency(hertz);

        public static Frequency FromMegaHertz(double megaHertz) => new Frequency(megaHertz * 1e6);

        public static implicit operator Frequency(double hertz) => new Frequency(hertz);

        public static bool operator ==(Frequency a, Frequency b) => Equals(a, b);

        public static bool operator !=(Frequency a, Frequency b) => !Equals(a, b);

        public bool Equals(Frequency other) => !(other is null) && Math.Abs(Hertz - other.Hertz) < 0.5;

        public override bool Equals(object obj) => Equals(obj as Frequency);

        public override int GetHashCode() => Math.Round(Hertz).GetHashCode();

        public override string ToString() => MegaHertz.ToString(CultureInfo.InvariantCulture) + " MHz";
    }

    /// <summary>A time span as the platform's DUT settings hold it.</summary>
    public class Time
    {
        private Time(double seconds)
        {
            Seconds = seconds;
        }

        /// <summary>The whole span in seconds.</summary>
        public double Seconds { get; }

        /// <summary>The whole span in milliseconds.</summary>
        public double Milliseconds => Seconds * 1000.0;

        public static Time FromSeconds(double value) => new Time(value);

        public static Time FromTimeSpanStructure(TimeSpan value) => new Time(value.TotalSeconds);

        public override string ToString() => Seconds.ToString(CultureInfo.InvariantCulture) + " s";
    }

    /// <summary>A closed range between two values.</summary>
    public class Range<T>
    {
        public Range(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Minimum { get; }

        public T Maximum { get; }
    }
}
