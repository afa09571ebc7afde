// Stand-in for the test platform's LBS evaluation settings: sigma limits and the reporting configuration.
using System;
using System.Linq;

namespace VelreFen.Contest.Technologies.Lbs
{
    /// <summary>A sigma limit: at least probabilityInPercent of the fixes lie within distanceInMeters.</summary>
    public class SigmaXitem
    {
        public SigmaXitem(XSigma xSigma, double distanceInMeters, double probabilityInPercent)
        {
            XSigma = xSigma;
            DistanceInMeters = distanceInMeters;
            ProbabilityInPercent = probabilityInPercent;
        }

        /// <summary>A sigma limit whose level names the percentage (e.g. Is67, Sigma95Percent).</summary>
        public SigmaXitem(XSigma xSigma, double distanceInMeters)
            : this(xSigma, distanceInMeters, double.Parse(new string(xSigma.ToString().Where(char.IsDigit).ToArray())))
        {
        }

        public XSigma XSigma { get; }

        public double DistanceInMeters { get; }

        public double ProbabilityInPercent { get; }

        public override string ToString() => $"{ProbabilityInPercent}% within {DistanceInMeters} m";
    }

    /// <summary>How often the UE reports its position: once, or periodically.</summary>
    public class LbsReportingConfiguration
    {
        public LbsReportingConfiguration(LbsReportingAmountLpp amount, LbsReportingIntervalLpp interval)
        {
            Amount = amount;
            Interval = interval;
        }

        private LbsReportingConfiguration()
        {
        }

        public static LbsReportingConfiguration SingleShot { get; } = new LbsReportingConfiguration();

        public bool IsSingleShot => this == SingleShot;

        public LbsReportingAmountLpp Amount { get; }

        public LbsReportingIntervalLpp Interval { get; }

        /// <summary>Time between two periodic reports.</summary>
        public TimeSpan IntervalTime => IsSingleShot ? TimeSpan.Zero
            : TimeSpan.FromSeconds(int.Parse(Interval.ToString().Substring("Seconds".Length)));

        public override string ToString() => IsSingleShot ? "single shot" : $"{Amount} reports every {IntervalTime.TotalSeconds} s";
    }
}
