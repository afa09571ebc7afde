/*
 * Provides five fixed deployment options, each identified by its string Value, with equality,
 * hashing and text all based on that Value.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.PropertyContainer
{
    /// <summary>
    /// The network architecture deployment options as offered in the settings. The first character
    /// of <see cref="Value"/> is the option number.
    /// </summary>
    public sealed class NetworkArchitectureDeployment
    {
        public static NetworkArchitectureDeployment Option1 { get; } = new NetworkArchitectureDeployment("1");
        public static NetworkArchitectureDeployment Option2 { get; } = new NetworkArchitectureDeployment("2");
        public static NetworkArchitectureDeployment Option3 { get; } = new NetworkArchitectureDeployment("3");
        public static NetworkArchitectureDeployment Option3A { get; } = new NetworkArchitectureDeployment("3A");
        public static NetworkArchitectureDeployment Option3X { get; } = new NetworkArchitectureDeployment("3X");

        /// <summary>
        /// Private, so the five static options are the only instances the class hands out.
        /// </summary>
        private NetworkArchitectureDeployment(string value)
        {
            Value = value;
        }

        public string Value { get; }

        /// <summary>
        /// The static object.Equals returns true for two nulls and false when only one side is
        /// null; otherwise it calls the Equals override below.
        /// </summary>
        public static bool operator ==(NetworkArchitectureDeployment left, NetworkArchitectureDeployment right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(NetworkArchitectureDeployment left, NetworkArchitectureDeployment right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            // Ordinal, case-sensitive string comparison: "3A" equals only "3A", not "3a" or "3".
            return obj is NetworkArchitectureDeployment other && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
