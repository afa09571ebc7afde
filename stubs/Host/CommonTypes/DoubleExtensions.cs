// Stand-in for the test platform's unit extensions on plain numbers (e.g. 85.dBm(), 3000.Meters(), 0.Degrees()).
// Each spelling the test cases use is here, for int and double receivers (numbers do not convert for extension calls).
// Every power spelling (dB, dBW, dBmi, ...) gives the dBm level the test files mean by it (e.g. -146.dBW() is -146 dBm).
using System;

namespace VelreFen.Contest.CommonTypes
{
    public static class DoubleExtensions
    {
        public static PowerLog dBm(this int value) => new PowerLog(value);
        public static PowerLog dBm(this double value) => new PowerLog(value);
        public static PowerLog Dbm(this int value) => new PowerLog(value);
        public static PowerLog Dbm(this double value) => new PowerLog(value);
        public static PowerLog dB(this int value) => new PowerLog(value);
        public static PowerLog dB(this double value) => new PowerLog(value);
        public static PowerLog dBmi(this int value) => new PowerLog(value);
        public static PowerLog dBmi(this double value) => new PowerLog(value);
        public static PowerLog dBW(this int value) => new PowerLog(value);
        public static PowerLog dBW(this double value) => new PowerLog(value);
        public static PowerLog DbW(this int value) => new PowerLog(value);
        public static PowerLog DbW(this double value) => new PowerLog(value);
        public static PowerLog dBw(this int value) => new PowerLog(value);
        public static PowerLog dBw(this double value) => new PowerLog(value);
        public static PowerLog DbmHz(this int value) => new PowerLog(value);
        public static PowerLog DbmHz(this double value) => new PowerLog(value);
        public static PowerLog dBmAbsolute(this int value) => new PowerLog(value);
        public static PowerLog dBmAbsolute(this double value) => new PowerLog(value);
        public static PowerLog dBmPerCarrier(this int value) => new PowerLog(value);
        public static PowerLog dBmPerCarrier(this double value) => new PowerLog(value);
        public static PowerLog dBmLog(this int value) => new PowerLog(value);
        public static PowerLog dBmLog(this double value) => new PowerLog(value);
        public static PowerLog dBmPerHz(this int value) => new PowerLog(value);
        public static PowerLog dBmPerHz(this double value) => new PowerLog(value);
        public static PowerLog PowerLog(this int value) => new PowerLog(value);
        public static PowerLog PowerLog(this double value) => new PowerLog(value);
        public static PowerLog dBm(this DoubleContest value) => new PowerLog(value.Value);
        public static PowerLog PowerLog(this PowerLog value) => value;
        public static Length Meters(this int value) => new Length(value);
        public static Length Meters(this double value) => new Length(value);
        public static Length m(this int value) => new Length(value);
        public static Length m(this double value) => new Length(value);
        public static Length AsMeters(this int value) => new Length(value);
        public static Length AsMeters(this double value) => new Length(value);
        public static DoubleContest Degrees(this int value) => new DoubleContest(value);
        public static DoubleContest Degrees(this double value) => new DoubleContest(value);
        public static DoubleContest Degree(this int value) => new DoubleContest(value);
        public static DoubleContest Degree(this double value) => new DoubleContest(value);
        public static DoubleContest Deg(this int value) => new DoubleContest(value);
        public static DoubleContest Deg(this double value) => new DoubleContest(value);
        public static DoubleContest deg(this int value) => new DoubleContest(value);
        public static DoubleContest deg(this double value) => new DoubleContest(value);
        public static DoubleContest DegWgs84(this int value) => new DoubleContest(value);
        public static DoubleContest DegWgs84(this double value) => new DoubleContest(value);
        public static DoubleContest DegreesContest(this int value) => new DoubleContest(value);
        public static DoubleContest DegreesContest(this double value) => new DoubleContest(value);
        public static DoubleContest DegreeContest(this int value) => new DoubleContest(value);
        public static DoubleContest DegreeContest(this double value) => new DoubleContest(value);
        public static DoubleContest DegreesToContest(this int value) => new DoubleContest(value);
        public static DoubleContest DegreesToContest(this double value) => new DoubleContest(value);
        public static DoubleContest DegreeReal(this int value) => new DoubleContest(value);
        public static DoubleContest DegreeReal(this double value) => new DoubleContest(value);
        public static DoubleContest ContestDeg(this int value) => new DoubleContest(value);
        public static DoubleContest ContestDeg(this double value) => new DoubleContest(value);
        public static DoubleContest ContestDouble(this int value) => new DoubleContest(value);
        public static DoubleContest ContestDouble(this double value) => new DoubleContest(value);
        public static DoubleContest AsDegree(this int value) => new DoubleContest(value);
        public static DoubleContest AsDegree(this double value) => new DoubleContest(value);
        public static DoubleContest DegreesLatitude(this int value) => new DoubleContest(value);
        public static DoubleContest DegreesLatitude(this double value) => new DoubleContest(value);
        public static DoubleContest DegreesLongitude(this int value) => new DoubleContest(value);
        public static DoubleContest DegreesLongitude(this double value) => new DoubleContest(value);
        public static Frequency MHz(this int value) => Frequency.FromMegaHertz(value);
        public static Frequency MHz(this double value) => Frequency.FromMegaHertz(value);
        public static Frequency AsHertz(this int value) => Frequency.FromHertz(value);
        public static Frequency AsHertz(this double value) => Frequency.FromHertz(value);
        public static TimeSpan sec(this int value) => TimeSpan.FromSeconds(value);
        public static TimeSpan sec(this double value) => TimeSpan.FromSeconds(value);
        public static TimeSpan Seconds(this int value) => TimeSpan.FromSeconds(value);
        public static TimeSpan Seconds(this double value) => TimeSpan.FromSeconds(value);
        public static TimeSpan Milliseconds(this int value) => TimeSpan.FromMilliseconds(value);
        public static TimeSpan Milliseconds(this double value) => TimeSpan.FromMilliseconds(value);
    }
}
