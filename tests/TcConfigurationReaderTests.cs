/*
 * Reads single parameters from the copy of the test case configuration file that sits beside the
 * test assembly.
 */
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using Xunit;

namespace VelreFen.Contest.CmxPerf.Lbs.Tests
{
    /// <summary>The test-case configuration file beside the assembly (this test's copy: LbsTcConfiguration.cfg).</summary>
    public class TcConfigurationReaderTests
    {
        [Fact]
        public void ValueIsTheTextAfterTheEqualsSignOfTheFirstLineWithoutHash()
        {
            // Expects the value exactly as it is written in this test's copy of the file.
            Assert.Equal("12.60.1", TcConfigurationReader.GetParameterValue("LriVersion"));
        }

        [Fact]
        public void UnknownParameterGivesEmptyString()
        {
            // A missing name gives an empty string rather than null or an exception.
            Assert.Equal(string.Empty, TcConfigurationReader.GetParameterValue("NoSuchParameterInTheCfg"));
        }
    }
}
