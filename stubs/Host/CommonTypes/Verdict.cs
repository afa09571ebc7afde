// Stand-in for the test platform's verdict, result and restriction types.
namespace VelreFen.Contest.CommonTypes
{
    /// <summary>A test verdict; the instances are fixed and compared by reference.</summary>
    public sealed class Verdict
    {
        private Verdict(string value)
        {
            Value = value;
        }

        public static Verdict NotInitialized { get; } = new Verdict("NotInitialized");

        public static Verdict Passed { get; } = new Verdict("Passed");

        public static Verdict PassedWithRestrictions { get; } = new Verdict("PassedWithRestrictions");

        public static Verdict Failed { get; } = new Verdict("Failed");

        public static Verdict Inconclusive { get; } = new Verdict("Inconclusive");

        public static Verdict Aborted { get; } = new Verdict("Aborted");

        public static Verdict NotApplicable { get; } = new Verdict("NotApplicable");

        public string Value { get; }

        public override string ToString() => Value;
    }

    /// <summary>The outcome of a platform call.</summary>
    public class Result
    {
        public Result(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        protected Result()
        {
        }

        public bool Success { get; protected set; }

        public string Message { get; protected set; }

        public override string ToString() => (Success ? "Success" : "Failure") + ": " + Message;
    }

    /// <summary>Why a verdict cannot be used for certification.</summary>
    public enum RestrictionType
    {
        Other,
        Modified,
        VirtualDeviceUsed,
        IntegrationModeEnabled
    }
}
